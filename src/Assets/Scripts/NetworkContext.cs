/// <summary>
/// Four named network settings: development, two production ones, and demo.
/// </summary>
public enum NetworkContext
{
    Development,
    Prod,
    Prod2,
    Demo
}
