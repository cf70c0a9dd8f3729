// Called when a building's happiness changes through a collect.
public delegate void AddHappinessHandler(ITileBuilding tile, float happinessAfter, bool maxReached, bool momentalRent);
