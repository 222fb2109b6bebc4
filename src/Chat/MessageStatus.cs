namespace Chat
{
    /// <summary>
    /// Delivery state shown next to a chat message.
    /// </summary>
    public enum MessageStatus
    {
        WAITING,
        SUCCESS,
        ERROR
    }
}
