using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.VisualC;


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

  }

}
