using System;

/// <summary>
/// Holds one fixed-length 1024-byte record. Every byte starts at 255, so fields that are never
/// written read back as 255.
/// </summary>
class DataPreprocessor
{
    private byte[] buffer;
    private int position;

    public DataPreprocessor()
    {
        this.position = 0;
        this.buffer = new byte[1024];
        for (int i = 0; i < 1024; i++)
        {
            this.buffer[i] = 255;
        }
    }

    /// <summary>
    /// Fills the field [offset, offset+length) with 255, then writes data over its start, one byte
    /// per char. For example, offset 10, length 8 and "AB" gives bytes 10..17 = 255, then 10='A'
    /// and 11='B', and the method returns 11.
    /// </summary>
    public int addDataString(int offset, String data, int length)
    {
        int whereToCopy=0;

        // Padding comes first so a shorter new value leaves no leftover characters from an older,
        // longer one.
        for (int i = 0; i < length; i++)
        {
            whereToCopy = offset + i;
            this.buffer[whereToCopy] = 255;
        }


        for (int i = 0; i < data.Length; i++)
        {
            whereToCopy = offset + i;
            // Convert.ToByte throws OverflowException for chars above 255, so data must stay in
            // the single-byte range.
            this.buffer[whereToCopy] = Convert.ToByte(data[i]);
        }
        // Returns the index of the last byte written. With empty data, that is the last padding
        // index; with zero length as well, it is 0.
        return whereToCopy;
    }

    public String getData(int start,int length)
    {
        string write = "";
        // Each byte maps back to the char with the same code, which mirrors addDataString.
        for (int i = start; i < start+length; i++)
        {
            write = write + Convert.ToChar(this.buffer[i]);
        }
        return write;
    }
    public void setBuffer(String data)
    {
        // Overwrites from index 0. Bytes past data.Length keep their previous contents.
        for (int i = 0; i < data.Length; i++)
        {
            this.buffer[i] = Convert.ToByte(data[i]);
        }

    }
}
