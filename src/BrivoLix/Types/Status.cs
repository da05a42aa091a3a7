namespace BrivoLix.Types
{
    /// <summary>
    /// Outcome of every dialer operation, sent by name in the SOAP replies.
    /// </summary>
    public enum Status
    {
        Ok,
        InvalidData,
        InvalidCredentials,
        TokenExpired,
        InvalidAgent,
        Failure
    }
}
