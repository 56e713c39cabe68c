using System;
using System.IO;

namespace BootLoader
{
    /// <summary>
    /// Intel HEX file read into a flash image of DATA_SIZE bytes; unwritten bytes are 0xFF and
    /// data outside the image is dropped.
    /// </summary>
    class HexFile
    {
        public const int BLOCK_SIZE = 60 * 64;
        // the area btl_read reads back from address 0
        public const int DATA_SIZE = 0xF400;

        private byte[] image;
        private int next;

        public HexFile(String file_name)
        {
            int upper = 0;

            this.image = new byte[DATA_SIZE];
            for (int i = 0; i < DATA_SIZE; i++) this.image[i] = 0xFF;
            this.next = 0;

            foreach (String line in File.ReadAllLines(file_name))
            {
                if (!line.StartsWith(":")) continue;
                byte[] record = new byte[(line.Length - 1) / 2];
                for (int i = 0; i < record.Length; i++) record[i] = Convert.ToByte(line.Substring(1 + 2 * i, 2), 16);

                int address = upper + (record[1] << 8 | record[2]);
                if (record[3] == 0x00)
                {
                    for (int i = 0; i < record[0]; i++)
                        if (address + i < DATA_SIZE) this.image[address + i] = record[4 + i];
                }
                else if (record[3] == 0x01) break;
                else if (record[3] == 0x02) upper = (record[4] << 8 | record[5]) << 4;
                else if (record[3] == 0x04) upper = (record[4] << 8 | record[5]) << 16;
            }
        }

        public byte[] getDATA()
        {
            return this.image;
        }

        /// <summary>
        /// The image in successive pieces of BLOCK_SIZE bytes, the last one shorter, then null.
        /// </summary>
        public byte[] getNextPacketData()
        {
            if (this.next >= DATA_SIZE) return null;
            byte[] piece = new byte[Math.Min(BLOCK_SIZE, DATA_SIZE - this.next)];
            Array.Copy(this.image, this.next, piece, 0, piece.Length);
            this.next += piece.Length;
            return piece;
        }

        /// <summary>
        /// The application's start block: the image's first BLOCK_SIZE bytes.
        /// </summary>
        public byte[] getStartPacketData()
        {
            byte[] piece = new byte[BLOCK_SIZE];
            Array.Copy(this.image, piece, BLOCK_SIZE);
            return piece;
        }

        /// <summary>
        /// 0 when data equals the image, else 1.
        /// </summary>
        public int checkData(byte[] data, int length)
        {
            if (length != DATA_SIZE) return 1;
            for (int i = 0; i < DATA_SIZE; i++)
                if (data[i] != this.image[i]) return 1;
            return 0;
        }
    }
}
