namespace Brirelor.Common.Abstractions
{
    /// <summary>
    /// Handler of a hub message: receives the registered recipient and the message.
    /// </summary>
    public delegate void MessageHandler<TRecipient, TMessage>(TRecipient recipient, TMessage message);
}
