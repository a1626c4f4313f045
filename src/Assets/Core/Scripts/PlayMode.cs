/// <summary>
/// The game's play modes; Normal, value zero, is the default of an unset field.
/// </summary>
public enum PlayMode
{
    Normal,
    Challenge
}
