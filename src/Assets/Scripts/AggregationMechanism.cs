/// <summary>
/// Names three ways of combining answers, as enum values 0 to 2.
/// </summary>
public enum AggregationMechanism
{
    probabilistic,
    hyperswarm,
    bootstrapping
}
