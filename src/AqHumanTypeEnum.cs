// Kinds of walkers on the map, as flags a prefab may combine.
using System;

[Flags]
public enum AqHumanTypeEnum
{
    AnyFlag = 0,
    HumanFlag = 1
}
