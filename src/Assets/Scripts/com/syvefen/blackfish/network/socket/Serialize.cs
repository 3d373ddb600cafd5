using System.Text;

namespace Assets.Scripts.com.syvefen.blackfish.network.socket
{
    /// <summary>
    /// Turns a received message into text.
    /// </summary>
    public static class Serialize
    {
        public static string ParseString(byte[] data)
        {
            return Encoding.UTF8.GetString(data);
        }
    }
}
