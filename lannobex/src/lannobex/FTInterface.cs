using System;
using System.Runtime.InteropServices;


namespace lannobex
{
partial class FTInterface
{
  private bool connected;
  private String name;
  private uint status;
  private unsafe void* handle;
  private byte[] data;

  [DllImport("ftd2xx.dll")]
  private static extern unsafe uint FT_Close(void* handle);

  [DllImport("ftd2xx.dll")]
  private static extern unsafe uint FT_SetBreakOn(void* handle);

  [DllImport("ftd2xx.dll")]
  private static extern unsafe uint FT_SetBreakOff(void* handle);

  [DllImport("ftd2xx.dll")]
  private static extern unsafe uint FT_OpenEx(String description, uint flags, void** handle);

  [DllImport("ftd2xx.dll")]
  private static extern unsafe uint FT_Write(void* handle, byte* buffer, uint length, uint* written);

  [DllImport("ftd2xx.dll")]
  private static extern unsafe uint FT_Read(void* handle, byte* buffer, uint length, uint* read);

  [DllImport("ftd2xx.dll")]
  private static extern unsafe uint FT_GetQueueStatus(void* handle, uint* count);

  private const uint FT_OPEN_BY_DESCRIPTION = 2;

  /// <summary>
  /// The connection exists only when FTOpen returns status 0. Otherwise data stays null, and
  /// getData then returns null.
  /// </summary>
  public FTInterface(String name)
  {
    this.connected = false;
    this.name = name;
    this.status = FTOpen();
    if (this.status == 0)
    {
      this.connected = true;
      // The receive buffer is allocated only on a successful open.
      this.data = new byte[8192];
    }
    else
    {
      this.connected = false;
    }
  }
  public unsafe uint FTClose()
  {
    // The handle is not cleared, so later calls still pass the closed handle.
    this.status = FT_Close(this.handle);
    return this.status;
  }
  /// <summary>
  /// Gives the status of the most recent D2XX call made through this object, not only the open.
  /// </summary>
  public int getStatus()
  {
    return (int)this.status;
  }
  /// <summary>
  /// Break on and break off are separate calls; the line stays in break until FTSetBreakOff is
  /// called.
  /// </summary>
  public unsafe int FTSetBreakOn()
  {
    this.status = FT_SetBreakOn(this.handle);
    return (int)this.status;
  }
  public unsafe int FTSetBreakOff()
  {
    this.status = FT_SetBreakOff(this.handle);
    return (int)this.status;
  }
  public byte[] getData()
  {
    return data;
  }
  /// <summary>
  /// Opens the device whose description is name.
  /// </summary>
  public unsafe uint FTOpen()
  {
    void* opened = null;
    this.status = FT_OpenEx(this.name, FT_OPEN_BY_DESCRIPTION, &opened);
    this.handle = opened;
    return this.status;
  }
  public unsafe int FTWrite(byte[] buffer, int length)
  {
    uint written = 0;
    fixed (byte* p = buffer)
    {
      this.status = FT_Write(this.handle, p, (uint)length, &written);
    }
    return (int)this.status;
  }
  /// <summary>
  /// Waits up to timeout ms for bytes and reads all that wait into data. Returns the count, 0 when
  /// nothing came, -12345 when the driver call fails (disconnected).
  /// </summary>
  public unsafe int FTRead(int timeout)
  {
    int count = 0;
    uint read = 0;
    DateTime stop = DateTime.Now.AddMilliseconds(timeout);

    do
    {
      count = BytesOnPort();
      if (this.status != 0) return -12345;
      if (count == 0) System.Threading.Thread.Sleep(1);
    } while (count == 0 && DateTime.Now < stop);

    if (count == 0) return 0;
    if (count > this.data.Length) this.data = new byte[count];
    fixed (byte* p = this.data)
    {
      this.status = FT_Read(this.handle, p, (uint)count, &read);
    }
    if (this.status != 0) return -12345;
    return (int)read;
  }
  public unsafe int BytesOnPort()
  {
    uint count = 0;
    this.status = FT_GetQueueStatus(this.handle, &count);
    return (int)count;
  }

  }

}
