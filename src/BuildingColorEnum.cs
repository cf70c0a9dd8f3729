// Colour variant of a building in the config ("Color"); NONE and None both mean an uncoloured building.
public enum BuildingColorEnum
{
    NONE = 0,
    None = NONE,
    White,
    Blue,
    Red,
    Green,
    Yellow
}
