using System.Collections.Generic;
using System.Text;

namespace melmeRex
{
    /// <summary>
    /// Cuts a byte stream of back-to-back JSON objects (no framing) into whole objects; a part of
    /// an object waits for the next bytes. The gateway stand-in and the updater compile this file
    /// too.
    /// </summary>
    internal class MessageSplitter
    {
        private readonly List<byte> pending = new List<byte>();
        private int depth;
        private bool inString;
        private bool escaped;

        public IEnumerable<string> Add(byte[] data, int count)
        {
            List<string> messages = new List<string>();
            for (int i = 0; i < count; i++)
            {
                byte b = data[i];
                if (depth == 0 && b != (byte)'{')
                    continue;
                pending.Add(b);
                if (inString)
                {
                    if (escaped)
                        escaped = false;
                    else if (b == (byte)'\\')
                        escaped = true;
                    else if (b == (byte)'"')
                        inString = false;
                }
                else if (b == (byte)'"')
                    inString = true;
                else if (b == (byte)'{')
                    depth++;
                else if (b == (byte)'}' && --depth == 0)
                {
                    messages.Add(Encoding.UTF8.GetString(pending.ToArray()));
                    pending.Clear();
                }
            }
            return messages;
        }
    }
}
