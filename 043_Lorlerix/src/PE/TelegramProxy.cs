/*
 * Base for services reached through a SocketClient. startProxy creates the client and routes
 * decoded telegrams to the overridable handleTelegram. The sendTelegram overloads queue outgoing
 * telegrams.
 */
namespace Lorlerix.PE
{
  public class TelegramProxy
  {
    public TelegramProxy(string _host, int _port)
    {
      host = _host;
      port = _port;
    }

    public virtual void startProxy()
    {
      socketClient = new SocketClient(host, port);
      socketClient.TelegramReceived += handleTelegram;
      started = true;
    }

    public void stopProxy()
    {
      if (!started)
        return;

      // Cancel only sets a flag, and the worker stops the next time it checks that flag;
      // handleTelegram stays subscribed.
      socketClient.Cancel();
      started = false;
    }

    protected virtual void handleTelegram(Telegram telegram)
    {

    }

    /// <summary>
    /// startProxy must have run first because the client is created there. The int arguments are
    /// cast to sbyte without a check, so 200 becomes -56.
    /// </summary>
    protected void sendTelegram(int one, int two, int three)
    {
      Telegram t = new Telegram((sbyte)one, (sbyte)two, (sbyte)three);

      socketClient.sendMessage(t);
    }

    protected void sendTelegram(int one, int two, int three, byte[] body)
    {
      Bytes bytes = new Bytes(body);

      Telegram t = new Telegram((sbyte)one, (sbyte)two, (sbyte)three, bytes);

      socketClient.sendMessage(t);
    }

    private string host;
    private int port;
    private bool started;
    private SocketClient socketClient;
  }
}

namespace Lorlerix.SocketComms
{
  public class TelegramHeaderConstants
  {
    public const sbyte FirstChar = (sbyte)'@';
    public const sbyte SecondChar = (sbyte)-'W';

    public const short HeaderLength = 11;
  }
}
