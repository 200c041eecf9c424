namespace DataTrek
{
    /// <summary>
    /// The two officers who talk on the bridge: left is the captain's second, right the data
    /// officer.
    /// </summary>
    public enum Character
    {
        left,
        right
    }

    public enum ChallengeButton
    {
        ready,
        send,
        receive
    }

    public enum ChallengeState
    {
        created,
        running,
        finished
    }

    /// <summary>
    /// error comes first: Challenge.result is never initialised, so a run that ends through an
    /// exception is shown as an error and is not logged.
    /// </summary>
    public enum ChallengeResult
    {
        error,
        success,
        failed
    }
}
