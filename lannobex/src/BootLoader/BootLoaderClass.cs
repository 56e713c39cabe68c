/*
 * Flashes a firmware image from a .hex file to a device over an FTInterface link and logs every
 * frame sent and received. Run drives the fixed sequence btl_start, btl_clear, btl_write,
 * btl_read, btl_write_start and btl_app, and stops at the first step that fails, turning it into a
 * step-specific exit code. Before each frame, wait_for_0F probes the line. Frames are built in the
 * shared packet buffer and byte-stuffed by dle_packet, and the single reply is read into buf_in;
 * get_clean_data undoes the stuffing for the read-back. Progress goes out through the
 * BackgroundWorker, and Run disposes the device and log on every path after its CONSTRUCT check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using lannobex;

namespace BootLoader

{
    partial class BootLoaderClass: IDisposable
    {

        private FTInterface usb;
        private StreamWriter log_file;
        private StreamReader stream;
        
        /// <summary>
        /// Supplies the data chunks in order through getNextPacketData, the start chunk, and the
        /// expected image for the read-back check.
        /// </summary>
        private HexFile hex;

        /// <summary>
        /// Last reply taken from usb.getData after a non-negative read. Error paths log it with
        /// length 0, so only their text is written.
        /// </summary>
        private byte[] buf_in;
        /// <summary>
        /// A 16-byte scratch buffer for short frames (probe, start, app) that are sent without byte
        /// stuffing. Their inner bytes are fixed and contain no 0x0F, 0x04 or 0x05.
        /// </summary>
        private byte[] buf_out;

        /// <summary>
        /// Shared frame buffer of BLOCK_SIZE+10 bytes: seven header bytes, BLOCK_SIZE data bytes
        /// and a three-byte trailer fit exactly at indices 0 to BLOCK_SIZE+9. Bytes from an earlier
        /// frame stay in it, and each method sends only the prefix it just filled.
        /// </summary>
        private byte[] packet;
        /// <summary>
        /// Reused for the hex chunk, then the stuffed frame, then the cleaned reply.
        /// </summary>
        private byte[] tmp_packet;
        private byte[] tmp_data;

        /// <summary>
        /// Timestamp of the latest log line.
        /// </summary>
        DateTime dt;
        DateTime t_start;
        DateTime t_stop;
        private BackgroundWorker bw;
        /// <summary>
        /// Progress value. Each step sets a fixed start (1, 5, 30, 85, 98, 100), and the loops add
        /// to it.
        /// </summary>
        private int percent;//dokonceno
        /// <summary>
        /// Set by the constructor to "OK" or "FAIL". Run compares it to "OK" before touching the
        /// device.
        /// </summary>
        private string CONSTRUCT;

        /// <summary>
        /// Opens logs/bootloader.log, the device with the given description and the .hex file.
        /// CONSTRUCT is "OK" only when all of that succeeded.
        /// </summary>
        public BootLoaderClass(String file, String device, BackgroundWorker bw)
        {
            this.CONSTRUCT = "FAIL";
            this.bw = bw;
            // The log is opened in append mode with AutoFlush, so earlier sessions stay in the
            // file and lines reach disk even if the process stops mid-transfer.
            if (!Directory.Exists("logs")) Directory.CreateDirectory("logs");
            this.log_file = new StreamWriter("logs/bootloader.log", true);
            this.log_file.AutoFlush = true;
            this.usb = new FTInterface(device);
            try
            {
                // If parsing throws, the constructor returns here with buf_out and packet still
                // null and CONSTRUCT still "FAIL". The FTInterface created above is kept until
                // Dispose.
                this.hex = new HexFile(file);
            }
            catch (Exception ex)
            {
                log(null, 0, "HEX FILE ERROR: " + ex.Message);
                return;
            }
            this.buf_out = new byte[16];
            // Sized for the largest frame, which is btl_write's header plus one block plus
            // trailer. btl_read's 11-byte frame needs a BLOCK_SIZE of at least 1.
            this.packet = new byte[HexFile.BLOCK_SIZE + 10];
            // CONSTRUCT becomes "OK" only when getStatus returns 0.
            if (this.usb.getStatus() == 0) this.CONSTRUCT = "OK";
        }

        /// <summary>
        /// Writes a millisecond timestamp and the text. When data is non-null it also writes the
        /// first length bytes as dash-separated hex, such as 0F-03-C0.
        /// </summary>
        private void log(byte[] data, int length, String text)
        {
            this.dt = DateTime.Now;
            this.log_file.Write(this.dt.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text);
            if (data != null) this.log_file.Write(" " + BitConverter.ToString(data, 0, length));
            this.log_file.WriteLine();
        }

        /// <summary>
        /// Closes the USB handle and the log.
        /// </summary>
        private void qs()
        {
            // Called only from Dispose(true). After it the log writer is closed, so any later log
            // or log_file write on this instance throws.
            this.usb.FTClose();
            this.log_file.Close();
        }

        /// <summary>
        /// Opens the session: it holds a break for 2 s, releases it, waits 500 ms, probes with
        /// wait_for_0F and sends the 5-byte frame 0F 00 00 00 04. It returns the reply byte count
        /// when positive, 0 when nothing arrived, or the negative read result on error. It returns
        /// -1 when ReportProgress throws and -33 when the probe fails; Run accepts only positive
        /// values.
        /// </summary>
        public int btl_start()
        {
            int err;
            int exit_btl_start;

            percent = 1;
            try
            {
                // ReportProgress throws InvalidOperationException when the worker was not set to
                // report progress. This is the only guarded ReportProgress call, so that check
                // happens before any device traffic.
                bw.ReportProgress(percent);
            }
            catch (Exception)
            {
                exit_btl_start = -1;
                return (exit_btl_start);
            }

            usb.FTSetBreakOn();

            System.Threading.Thread.Sleep(2000);
            
            usb.FTSetBreakOff();

            System.Threading.Thread.Sleep(500);

            if (wait_for_0F()==false) return(-33);
            

            buf_out[0x00] = 0x0F;
            buf_out[0x01] = 0x00;
            buf_out[0x02] = 0x00;
            buf_out[0x03] = 0x00;
            buf_out[0x04] = 0x04;
            log(buf_out, 5, "ZAPSANO");
            usb.FTWrite(buf_out, 5);
            
            System.Threading.Thread.Sleep(100);

            // The result is treated as the number of bytes received, with 0 meaning no reply and
            // negative values as error codes.
            err = usb.FTRead(100);
            
            if (err > 0)
            {
                buf_in = usb.getData();
                log(buf_in, err, "NACTENO");
                exit_btl_start = err;
            }
            else if (err == 0)
            {
                log(buf_in, 0, "NACTENO - CHYBA bez odpovedi!");
                exit_btl_start = 0;
            }
            else
            {
                log(buf_in, 0, "NACTENO - CHYBA ODPOJENO!");
                exit_btl_start = err;
            }

            return (exit_btl_start);
        }
        /// <summary>
        /// Sends one 0x03 frame per step, walking an address down from (HIGH&lt;&lt;8)|LOW to 0 in
        /// steps of BLOCK*BLOCK_SIZE; 0 itself is sent as the last frame. Run's call (252, 192, 60,
        /// 64) gives a start of 0xFCC0 = 64704 and a step of 3840, so the addresses are 64704,
        /// 60864, …, 7104, then 3264, then 0. That is 18 frames, moving progress from 5 to 23. It
        /// returns the last reply's byte count, so a final empty reply counts as failure in Run.
        /// </summary>
        public int btl_clear(byte HIGH,byte LOW,byte BLOCK,UInt32 BLOCK_SIZE)
        {
            int err = 0;
            percent = 5;
            bw.ReportProgress(percent);

            UInt16 address;
            UInt16 offset;
            // BLOCK*BLOCK_SIZE is computed as UInt32 and truncated to 16 bits. The loop needs a
            // nonzero step to bring offset down to 0, unless HIGH and LOW are both 0.
            UInt16 block_address = (UInt16)(BLOCK * BLOCK_SIZE);

            offset = HIGH;
            offset <<= 8;
            offset |= LOW;		

            Boolean clear_stop = true;
            while (clear_stop==true)
            {
                percent = percent + 1;
                bw.ReportProgress(percent);

                // An offset of 0 marks the last pass. The else branch below then also runs and
                // leaves both address and offset at 0.
                if (offset == 0)
                {
                    address = 0;
                    clear_stop = false;
                }
                // While a full step remains, the current offset is sent as the address and one
                // step is subtracted.
                if (offset >= block_address)
                {
                    address = offset;
                    offset -= block_address;
                }
                else
                {
                    // A remainder smaller than one step is sent as its own address, and the next
                    // pass sends 0. For example, 3264 < 3840 gives address 3264 and then 0.
                    address = offset;
                    offset = 0;
                }

                byte add_low;
                byte add_high;
                UInt16 temp=address;

                // Shifting the UInt16 left by 8 drops the high byte when the result is cast back
                // to 16 bits, so the right shift leaves the low byte: 0xFCC0 becomes 0xC000 and
                // then 0x00C0.
                temp <<= 8;
                temp >>= 8;

                add_low = (byte)(temp);

                temp = address;
                temp >>= 8; //temp = temp >> 8;

                add_high = (byte)(temp);

                if (wait_for_0F() == false) return (-33);

                // Frame layout: start byte 0x0F, command 0x03, address low and high, two zeros,
                // BLOCK, two zeros, and end byte 0x04. dle_packet then escapes any inner 0x0F,
                // 0x04 or 0x05.
                packet[0x00] = 0x0F;
                packet[0x01] = 0x03;
                packet[0x02] = add_low;
                packet[0x03] = add_high;
                packet[0x04] = 0;
                packet[0x05] = 0;
                packet[0x06] = BLOCK;
                packet[0x07] = 0x00;
                packet[0x08] = 0x00;
                packet[0x09] = 0x04;

                tmp_packet = dle_packet(packet, 10);


                log(tmp_packet, tmp_packet.Length, "ZAPSANO");
                usb.FTWrite(tmp_packet, tmp_packet.Length);

                // -12345 is tested before the general negative case because Run passes it up
                // unchanged, while other failures become step codes. A zero count falls into the
                // last branch, and the loop goes on.
                err = usb.FTRead(0x0064);

                if (err == -12345)
                {
                    log(buf_in, 0, "NACTENO - CHYBA ODPOJENO");
                    return err;
                }
                else if (err < 0)
                {
                    log(buf_in, 0, "NACTENO - CHYBA timeout: " + Convert.ToString(err));
                    return err;
                }
                else
                {
                    buf_in = usb.getData();
                    log(buf_in, err, "NACTENO");
                }
                
            }
            return err;
          }
        /// <summary>
        /// Sends every data chunk from hex in order, each as a 0x04 frame addressed by its byte
        /// offset into the image. The offset starts at 0 and grows by BLOCK_SIZE per chunk, and
        /// progress starts at 30 and grows by 3 per chunk. It returns the last reply's byte count;
        /// if hex yields no chunk at all, err stays 0 and Run reports a write failure.
        /// </summary>
        public int btl_write(int BLOCK_SIZE)
        {
            int err = 0;
            percent = 30;
            bw.ReportProgress(percent);

            int block_count = 0;

            tmp_packet = hex.getNextPacketData();

            while (tmp_packet!=null)
            { 
                percent = percent + 3;
                bw.ReportProgress(percent);
  
                // The three shift pairs split block_count into a 24-bit little-endian address. The
                // arithmetic right shift sign-extends, but the byte cast keeps only the wanted 8
                // bits. For example, 0x012340 gives low 0x40, mid 0x23 and high 0x01.
                int loc_address = block_count;
                loc_address <<= 24;
                loc_address >>= 24;
                byte address_low = (byte)loc_address;

                loc_address = block_count;
                loc_address <<= 16;
                loc_address >>= 24;
                byte address_mid = (byte)loc_address;

                loc_address = block_count;
                loc_address <<= 8;
                loc_address >>= 24;
                byte address_high = (byte)loc_address;

                if (wait_for_0F() == false) return (-33);

                packet[0x00] = 0x0F;
                packet[0x01] = 0x04;
                packet[0x02] = address_low;
                packet[0x03] = address_mid;
                packet[0x04] = address_high;
                packet[0x05] = 0;
                packet[0x06] = 60;


                // The trailer is written at fixed offsets after BLOCK_SIZE data bytes, so each
                // chunk is expected to be exactly BLOCK_SIZE bytes long, with BLOCK_SIZE equal to
                // HexFile.BLOCK_SIZE. CopyTo throws if a chunk is longer than BLOCK_SIZE+3.
                tmp_packet.CopyTo(packet, 7);

                packet[BLOCK_SIZE + 7] = 0;
                packet[BLOCK_SIZE + 8] = 0;
                packet[BLOCK_SIZE + 9] = 4;

                // tmp_packet now holds the stuffed frame. It is replaced by the next chunk at the
                // end of the loop.
                tmp_packet=dle_packet(packet,BLOCK_SIZE+10);

                usb.FTWrite(tmp_packet, tmp_packet.Length);
                log(tmp_packet, tmp_packet.Length, "ZAPSANO");

                err = usb.FTRead(0x0064);
                if (err == -12345)
                {
                    log(buf_in, 0, "NACTENO CHYBA ODPOJENO");
                    return err;
                }
                else if (err < 0)
                {
                    log(buf_in, 0, "NACTENO CHYBA timeout");
                    return err;
                }
                else
                {
                    buf_in = usb.getData();
                    log(buf_in, err, "NACTENO");
                }

                // block_count counts bytes, not blocks: it advances by BLOCK_SIZE per chunk.
                block_count = BLOCK_SIZE + block_count;
                tmp_packet = hex.getNextPacketData();
            }
            return (err);
        }
        /// <summary>
        /// Sends the chunk from hex.getStartPacketData as one 0x04 frame with the fixed address
        /// bytes FC FC 00, using btl_write's layout. Run calls it only after the read-back has
        /// passed. It returns the reply byte count, or the same negative values as btl_write.
        /// </summary>
        public int btl_write_start(int BLOCK_SIZE)
        {
            int err;

            percent = 98;
            bw.ReportProgress(percent);
                      
            tmp_packet = hex.getStartPacketData();

            if (wait_for_0F() == false) return (-33);

            packet[0x00] = 0x0F;
            packet[0x01] = 0x04;
            packet[0x02] = 0xFC;
            packet[0x03] = 0xFC;
            packet[0x04] = 0;
            packet[0x05] = 0;
            packet[0x06] = 60;

            tmp_packet.CopyTo(packet, 7);

            packet[BLOCK_SIZE + 7] = 0;
            packet[BLOCK_SIZE + 8] = 0;
            packet[BLOCK_SIZE + 9] = 4;

            tmp_packet = dle_packet(packet, BLOCK_SIZE + 10);

            usb.FTWrite(tmp_packet, tmp_packet.Length);
            log(tmp_packet, tmp_packet.Length, "ZAPSANO");

            err = usb.FTRead(0x0064);
            if (err == -12345)
            {
                log(buf_in, 0, "NACTENO CHYBA ODPOJENO");
                return err;
            }
            else if (err < 0)
            {
                log(buf_in, 0, "NACTENO CHYBA timeout");
                return err;
            }
            else
            {
                buf_in = usb.getData();
                log(buf_in, err, "NACTENO");
            }

            return (err);
        }

        /// <summary>
        /// Sends the 11-byte 0x01 frame and takes the whole reply from a single read. It strips the
        /// reply's framing with get_clean_data and passes the bytes to hex.checkData, logging both
        /// the cleaned reply and hex.getDATA for comparison. It returns the value derived from
        /// checkData's index below, a negative read code, or -33.
        /// </summary>
        public int btl_read()
        {
            int index = 0, err;
            int exit_btl_read;

            percent = 85;
            bw.ReportProgress(percent);

            if (wait_for_0F() == false) return (-33);

            packet[0x00] = 0x0F;
            packet[0x01] = 0x01;
            packet[0x02] = 0;
            packet[0x03] = 0;
            packet[0x04] = 0;
            packet[0x05] = 0;
            packet[0x06] = 0;
            packet[0x07] = 0xF4;
            packet[0x08] = 0;
            packet[0x09] = 0;
            packet[0x0A] = 0x04;

            // No byte between the markers here is 0x0F, 0x04 or 0x05, so stuffing leaves the frame
            // at 11 bytes.
            tmp_packet = dle_packet(packet, 11);

            usb.FTWrite(tmp_packet, tmp_packet.Length);
            log(tmp_packet, tmp_packet.Length, "ZAPSANO");

            err = usb.FTRead(0x0064);
            if (err == -12345)
            {
                log(buf_in, 0, "NACTENO CHYBA ODPOJENO");
                return err;
            }
            else if (err < 0)
            {
                log(buf_in, 0, "NACTENO CHYBA timeout");
                return err;
            }
            else
            {
                percent = 90;
                bw.ReportProgress(percent);

                buf_in = usb.getData();
                log(buf_in, err, "NACTENO");

                tmp_packet = get_clean_data(buf_in, err);

                log(tmp_packet, tmp_packet.Length, "CLEAN DATA");

                tmp_data = hex.getDATA();

                log(tmp_data, tmp_data.Length, "ORIGINAL DATA");

                try
                {
                    // If checkData throws, both arrays are logged again and index is forced to 1.
                    index = hex.checkData(tmp_packet, tmp_packet.Length);
                }
                catch (Exception ex)
                {
                    log(null, 0, "KONTROLA CHYBA ->");
                    log(tmp_packet, tmp_packet.Length, "KONTROLA CHYBA PRECTENO: ");
                    tmp_packet = hex.getDATA();
                    log(tmp_packet, tmp_packet.Length, "KONTROLA CHYBA v DATA: ");
                    log(null, 0, "KONTROLA CHYBA EXCEPTION ->"+ex.Message);
                    index = 1;
                }

                percent = 95;
                bw.ReportProgress(percent);

                // checkData's index is turned into the return value: an index of 0 gives 1, which
                // counts as success in Run, and an index of 1 gives 0, which counts as failure. If
                // checkData throws, index is 1 and this returns 0.
                exit_btl_read = (index - 1) * (-1);

                return (exit_btl_read);
            }
       
        }

        /// <summary>
        /// After a successful probe, sends 0F 08 04 and returns 0 without reading a reply. Only the
        /// probe can make it fail, with -33.
        /// </summary>
        public int btl_app()
        {
            int exit_btl_app;

            percent = 100;
            bw.ReportProgress(percent);

            if (wait_for_0F() == false) return(-33);

            buf_out[0x00] = 0x0F;
            buf_out[0x01] = 0x08;
            buf_out[0x02] = 0x04;

            usb.FTWrite(buf_out, 3);
            log(buf_out, 3, "ZAPSANO");
            exit_btl_app = 0;
            return (exit_btl_app);
        }

        /// <summary>
        /// Returns usb.getStatus. On a nonzero status it writes a line and closes the log, after
        /// which log writes on this instance throw. Run does not call it.
        /// </summary>
        public int btl_status()
        {
            int err = usb.getStatus();

            if (err != 0)
            {
                log_file.WriteLine(" -BTL: CHYBA V PRIPOJENI K ZARIZENI");

                log_file.Close();
            }

            return err;
        }

        /// <summary>
        /// Byte-stuffs a frame: every 0x0F, 0x04 or 0x05 strictly between the first and last byte
        /// gets a 0x05 written before it. The first and last bytes are copied unchanged, so they
        /// still mark the frame. For example, 0F 01 05 04 becomes 0F 01 05 05 04, five bytes.
        /// Exceptions are logged and the method goes on, returning whatever final holds.
        /// </summary>
        private byte[] dle_packet(byte[] packet, int length)
        {
            int counter;

            byte[] final;

            int clear_data;
            int ex;
            int y;

            final = null;
            
            log(null, 0, "DEBUG_DLE - START"); 
            log(null, 0, "DEBUG_DLE - VSTUP POLE O DELCE: "+Convert.ToString(length));
            
            clear_data = 0;
            
            try{
            // Counts over positions 1 to length-2, the same range the copy loop escapes, so the
            // output size matches the bytes written.
            for(counter=1;counter<(length-1);counter++)
            {
                if((packet[counter]==0x0F)||(packet[counter]==0x04)||(packet[counter]==0x05)) clear_data++;
            }
            }
            catch (Exception ex1)
            {
                log(null, 0, "DEBUG_DLE - CHYBA V METODE HLEDANI KONTROLNICH ZNAKU");
                log(null, 0, "DEBUG_DLE - EXCEPTION: " + ex1.Message);

            }


            log(null, 0, "DEBUG_DLE - POCET KONTROLNICH ZNAKU: " + Convert.ToString(clear_data));

            
           
            
            try{
                final = new byte[length + clear_data];
            }
            catch (Exception ex2)
            {
                log(null, 0, "DEBUG_DLE - CHYBA V ZAKLADANI POMOCNEHO POLE: "+Convert.ToString(length+clear_data));
                log(null, 0, "DEBUG_DLE - EXCEPTION: " + ex2.Message);
            }
            
            log(null, 0, "DEBUG_DLE - POMOCNE POLE ZALOZENO OK");


            ex = 0;
            
            y = 0;
            
            try{
            // ex is the number of escapes inserted so far, so the input byte at counter lands at
            // counter+ex in the output.
            for (counter = 0; counter < length; counter++)
            {
                y = counter;
                if ((packet[counter] == 0x0F) || (packet[counter] == 0x04) || (packet[counter] == 0x05))
                {
                    if ((counter != 0) && (counter != (length - 1)))
                    {
                        final[counter + ex] = 0x05; 
                        ex++;
                        final[counter + ex] = packet[counter];
                    }
                    else final[counter + ex] = packet[counter];

                }
                else final[counter + ex] = packet[counter];
            }
            }
            catch (Exception ex3)
            {
                log(null, 0, "DEBUG_DLE - CHYBA V PREVODU - POZICE: "+Convert.ToString(y));
                log(null, 0, "DEBUG_DLE - EXCEPTION: " + ex3.Message);
            }
            return final;
        }



        /// <summary>
        /// Undoes dle_packet on a reply of length bytes: it skips a leading run of 0x0F bytes,
        /// ignores the last three bytes and removes each 0x05 escape. For example, 0F 0F 01 05 04
        /// 22 00 00 04 (length 9) has two leading 0x0F bytes and one pair 05 04. The result is
        /// therefore 9-2-3-1 = 3 bytes: 01 04 22. On any exception it logs, shows a message box and
        /// returns whatever final holds.
        /// </summary>
        private byte[] get_clean_data(byte[] packet, int length)
        {

            int counter;
            byte last;

            int clear_data,detect,x,y,z;

            byte[] final;

            final=null;

            clear_data = 0;
            detect = 0;
            
            log(null, 0, "DEBUG_CLEAN - START"); 
            log(null, 0, "DEBUG_CLEAN - VSTUP POLE O DELCE: "+Convert.ToString(length));

            try{    
            // The leading run is counted only within the first length-3 bytes and stops at the
            // first other byte.
            for (x = 0; x < (length - 3); x++)
            {
                if (packet[x] == 0x0F)
                {
                    detect++;
                }
                else break;
            }
            }
            catch (Exception ex1)
            {
                log(null, 0, "DEBUG_CLEAN - CHYBA V METODE HLEDANI 0F ZNAKU");
                log(null, 0, "DEBUG_CLEAN - EXCEPTION: " + ex1.Message);
                MessageBox.Show("NASTALA CHYBA 2 - UKONCETE PROGRAM A LOG ODESLETE PROSIM EMAILEM K ANALYZE...");

            }

            last = 0;
            
            try{
            // Counts pairs whose second byte is 0x0F, 0x04 or 0x05 and directly follows a 0x05.
            // This scan starts at 0, but leading 0x0F bytes never follow a 0x05, so they add
            // nothing.
            for(counter=0;counter<(length-3);counter++)
            {
                if((packet[counter]==0x0F)||(packet[counter]==0x04)||(packet[counter]==0x05))
                {
                    if(last==0x05)
                    {
                        // The escaped byte closes the pair, so it does not open another escape.
                        clear_data++;
                        last=0;
                        continue;
                    }
                }
                last=packet[counter];
            }
            }
            catch (Exception ex2)
            {
                log(null, 0, "DEBUG_CLEAN - CHYBA V METODE HLEDANI KONTROLNICH ZNAKU");
                log(null, 0, "DEBUG_CLEAN - EXCEPTION: " + ex2.Message);
                MessageBox.Show("NASTALA CHYBA 1 - UKONCETE PROGRAM A LOG ODESLETE PROSIM EMAILEM K ANALYZE...");

            }

            log(null, 0, "DEBUG_CLEAN - POCET KONTROLNICH ZNAKU: " + Convert.ToString(clear_data));
            try{
            // A negative size makes new throw OverflowException. The catch then substitutes an
            // empty array, and any write into it lands in the copy loop's own catch.
            final = new byte[length - clear_data - 3-detect];
            }
            catch (Exception ex3)
            {
                log(null, 0, "DEBUG_CLEAN - CHYBA V ZAKLADANI POMOCNEHO POLE: " + Convert.ToString(length+clear_data));
                log(null, 0, "DEBUG_CLEAN - EXCEPTION: " + ex3.Message);
                MessageBox.Show("NASTALA CHYBA 2 - UKONCETE PROGRAM A LOG ODESLETE PROSIM EMAILEM K ANALYZE...");
                final = new byte[0];
            }
            y = 0;

            z = 0;


            last = 0;
         
            try{
            // Copying starts after the leading 0x0F run, and y counts output bytes.
            for(counter=0+detect;counter<(length-3);counter++)
            {
                z = counter;
                // Every 0x05 here is an escape: it is dropped and the byte after it, a 0x05
                // too for an escaped 0x05, is copied as data. If the escape is the last examined
                // byte, the next read is one of the three trailing bytes.
                if (packet[counter] == 0x05)
                {
                    counter++;
                    final[y] = packet[counter];
                }
                else
                {
                    final[y] = packet[counter];
                }
                y++;
            }
            }
            catch (Exception ex4)
            {
                log(null, 0, "DEBUG_CLEAN - CHYBA V PREVODU - POZICE: " + Convert.ToString(z));
                log(null, 0, "DEBUG_CLEAN - EXCEPTION: " + ex4.Message);
                MessageBox.Show("NASTALA CHYBA 3 - UKONCETE PROGRAM A LOG ODESLETE PROSIM EMAILEM K ANALYZE...");

            }
           
            return final;
       
        }

              
        //pokusit se o komunikaci s FW
        public int Run()
        {
            // Runs the six steps in order with 100 ms pauses. It returns -1 if construction failed
            // and 0 on success. It returns 1 to 6 for the first failing step in the order start,
            // clear, write, read, start write, app, or -12345 when that step returned -12345. A
            // -33 probe failure therefore becomes the step's code, and a second Run on the same
            // instance would write to a closed log.
            int exit,err;
            
            
            // This path calls no Dispose, so the device and log stay open for the caller to
            // release.
            if (CONSTRUCT != "OK") 
                {
                    log_file.WriteLine(" -BTL: firmware procedure finished with error...");
                    exit = -1;
                    return exit;
                }
            log_file.WriteLine("<--------- NEW BOOTLOADING START --------> ");
            log_file.WriteLine("MAIN: BTL init");
            
            
            err = btl_start();

            // Steps one to five must return a positive value; only btl_app is checked for exactly
            // 0.
            if (err > 0 )
            {
                log_file.WriteLine("MAIN: BTL init OK");
            }
            else
            {
                log_file.WriteLine("MAIN: BTL init FAIL " + Convert.ToString(err));
                log_file.WriteLine("<--------- NEW BOOTLOADING END --------> ");
                Dispose();
                if(err==-12345) 
                {
                    exit = -12345;
                    return exit;
                }
                exit = 1;
                return exit;
            }

            System.Threading.Thread.Sleep(100);

         
            err = btl_clear(252, 192, 60, 64);
            if (err > 0)
            {
                log_file.WriteLine("MAIN: BTL CLEAR OK");
            }
            else
            {
                log_file.WriteLine("MAIN: BTL CLEAR FAIL: " + Convert.ToString(err));
                Dispose();
                if (err == -12345) 
                { exit = -12345; return exit; }
                exit = 2;
                return exit;
           }

            System.Threading.Thread.Sleep(100);


            err = btl_write(HexFile.BLOCK_SIZE);
           
            
            if (err > 0)
            {
                log_file.WriteLine("MAIN: BTL WRITING OK");
            }
            else
            {
                log_file.WriteLine("MAIN: BTL WRITING FAIL: " + Convert.ToString(err));
                log_file.WriteLine("<--------- NEW BOOTLOADING END --------> ");
                Dispose();
                if (err == -12345) 
                { exit = -12345; return exit; }
                exit = 3;
                return exit;
            }
            
            
            System.Threading.Thread.Sleep(100);



            // btl_read returns a positive value only when checkData's index is 0 or less, so any
            // other index stops the run here before btl_write_start.
            err = btl_read();

            if (err > 0)
            {
                log_file.WriteLine("MAIN: BTL READING OK");
            }
            else
            {
                log_file.WriteLine("MAIN: BTL READING FAIL: " + Convert.ToString(err));
                log_file.WriteLine("<--------- NEW BOOTLOADING END --------> ");
                Dispose();
                if (err == -12345) 
                {
                    exit = -12345;
                    return exit;
                }
                exit = 4;
                return exit;
            }

            System.Threading.Thread.Sleep(100);

           
            err = btl_write_start(HexFile.BLOCK_SIZE); 
            if (err > 0)
            {
                log_file.WriteLine("MAIN: BTL START WRITE OK");
            }
            else
            {
                log_file.WriteLine("MAIN: BTL START WRITE FAIL: " + Convert.ToString(err));
                log_file.WriteLine("<--------- NEW BOOTLOADING END --------> ");
                Dispose();
                if (err == -12345) 
                {exit = -12345; return exit;}
                exit = 5;
                return exit;
            }


            System.Threading.Thread.Sleep(100);

        
            err = btl_app();
            if (err == 0)
            {
                log_file.WriteLine("MAIN: BTL START APP OK");
            }
            else 
            {
                log_file.WriteLine("MAIN: BTL START APP FAIL: " + Convert.ToString(err));
                log_file.WriteLine("<--------- NEW BOOTLOADING END --------> ");
                Dispose();
                if (err == -12345) 
                {exit = -12345; return exit;}
                exit = 6;
                return exit;
            }

            log_file.WriteLine("MAIN: BootLoad process looks OK");
            log_file.WriteLine("<--------- NEW BOOTLOADING END --------> ");
            Dispose();
            exit = 0;
            return exit;

        
        }


        /// <summary>
        /// Probes up to 50 times: each pass writes one 0x0F, checks how many bytes are waiting and
        /// sleeps 10 ms, so it gives up after about half a second. Any waiting byte counts as
        /// success whatever its value, and this method does not read it. Every step calls it before
        /// sending and turns false into -33.
        /// </summary>
        public bool wait_for_0F()
        {
            int i = 50;

            while (i > 0)
            {
                buf_out[0] = 0x0F;
                usb.FTWrite(buf_out, 1);

                // The count is taken before the sleep, so bytes that arrive during the sleep are
                // seen only on the next pass.
                int bytes = usb.BytesOnPort();

                System.Threading.Thread.Sleep(10);

                if (bytes != 0)
                {
                    log(null, 0, "0F SEKVENCE OK");
                    return true;
                }

                i--;
            }
            log(null, 0, "0F SEKVENCE FAIL");

            return false;
        }


        /// <summary>
        /// Releases the device and the log only when called with true; with false nothing happens.
        /// </summary>
        protected virtual void Dispose(Boolean CalledFromDispose)
        {
            if (CalledFromDispose)
            {
                qs();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
