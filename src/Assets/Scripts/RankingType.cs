/// <summary>
/// Has no named members, so only cast numbers such as the default 0 exist.
/// </summary>
public enum RankingType
{
}
