namespace PelteMex.LWData
{
  /// <summary>
  /// Receives the messages of a WeakMessageSource it has subscribed to.
  /// </summary>
  public interface IWeakMessageHandler<TMessage>
  {
    void Handle(TMessage message);
  }
}
