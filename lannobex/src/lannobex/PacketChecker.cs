using System;
using System.Collections.Generic;
using System.Collections;

namespace lannobex
{
    /// <summary>
    /// Tracks packets waiting for acknowledgement, keyed by packet text, with a send count stored
    /// as a string.
    /// </summary>
    class PacketChecker
    {
        private Hashtable table;
        public PacketChecker()
        {
            this.table = new Hashtable();
        }
        /// <summary>
        /// Returns false and keeps the existing count when the same packet is already pending.
        /// </summary>
        public bool addPacket(String packet)
        {
            if (this.table.ContainsKey(packet))
            {
                return false;
            }
            else
            {
                this.table.Add(packet,"0");
                return true;
            }
        }
        /// <summary>
        /// Removes and returns one packet whose send count is above 3, meaning it was handed out by
        /// getNext at least four times. Returns null when there is none.
        /// </summary>
        public String exceetedPacket()
        {
            IEnumerator keys = null;
            String key = null;

            int value = 0;

            keys = this.table.Keys.GetEnumerator();
            while (keys.MoveNext())
            {
                key = (String)keys.Current;

                value = Convert.ToInt32(this.table[key]);
                if (value > 3)
                {
                    // Returns right after Remove because a Hashtable enumerator becomes invalid
                    // once the table changes.
                    this.table.Remove(key);
                    return key;
                }
            }
            return null;

        }
        public bool containsPacket()
        {
            if (this.table.Count > 0) 
            {
                return true;
            }
            else 
            {
                return false;
            }
        }
        /// <summary>
        /// Hands out the first packet in Hashtable order and counts the send. The same packet keeps
        /// coming back until it is removed, so other packets wait behind it.
        /// </summary>
        public String getNext()
        {
            IEnumerator keys = null;
            String key = null;
            int value = 0;
            keys = this.table.Keys.GetEnumerator();
            if (keys.MoveNext())
            {
                key = (String)keys.Current;
                value = Convert.ToInt32(this.table[key]);
                value = value + 1;
                // The count is stored back as text, so it is converted on every read.
                this.table[key] = Convert.ToString(value);
                return key;
            }
            return null;
        }
        /// <summary>
        /// Called when a packet is confirmed. Returns false for a packet that is not pending.
        /// </summary>
        public bool removePacket(String packet)
        {
            if (this.table.ContainsKey(packet))
            {
                this.table.Remove(packet);
                return true;

            }
            else
            {
                return false;
            }
        }
    }
}
