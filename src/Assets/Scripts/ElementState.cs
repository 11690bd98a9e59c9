/// <summary>
/// The two states a list element can be in: without or with an error.
/// </summary>
public enum ElementState
{
    noError,
    error
}
