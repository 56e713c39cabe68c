/*
 * Tests the boot loader, the hex image, the main form's first-run wizard, the settings and
 * language parsers, packet resending and field padding. Most tests first call Folder.Enter, which
 * makes a fresh temporary folder current so relative files such as test.hex land there. Calls that
 * may open modal windows run inside Folder.ClosingDialogs.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BootLoader;
using lannobex;
using Xunit;

namespace tests
{
    public class LannobexTests
    {
        // Data at 0 with every byte the frames escape, a segment record (0x1000) and data past
        // the image (0x10000, dropped).
        static string WriteHex()
        {
            // Traced through HexFile, the 02 record sets upper to 0x0100 << 4 = 0x1000, so 11 22
            // lands at 0x1000. The 04 record sets upper to 0x10000, past the 0xF400-byte image, so
            // 33 44 is dropped.
            File.WriteAllLines("test.hex", new[] {
                ":0A000000050505050F0F040405AA0D",
                ":020000020100FB", ":020000001122CB",
                ":020000040001F9", ":02000000334487",
                ":00000001FF" });
            return "test.hex";
        }

        [Fact]
        public void FirmwareUploadRunsToTheEndAndReadsItBack()
        {
            Folder.Enter();
            // The description matches the DEVICE line Folder.Enter writes. The next test passes
            // OTHER instead and gets a non-zero status.
            var btl = new BootLoaderClass(WriteHex(), "LANNOBEX", new BackgroundWorker { WorkerReportsProgress = true });
            Assert.Equal(0, btl.btl_status());
            // a read that no reply answers gives no data rather than none at all
            var clean = typeof(BootLoaderClass).GetMethod("get_clean_data", BindingFlags.NonPublic | BindingFlags.Instance);
            byte[] none = null;
            // The private get_clean_data is reached by reflection with a zeroed 16-byte buffer and
            // 0.
            Folder.ClosingDialogs(() => none = (byte[])clean.Invoke(btl, new object[] { new byte[16], 0 }));
            int result = -1;
            Folder.ClosingDialogs(() => result = btl.Run());
            Assert.Equal(0, result);
            Assert.Empty(none);
        }

        [Fact]
        public void WrongDescriptionIsNotConnected()
        {
            Folder.Enter();
            var btl = new BootLoaderClass(WriteHex(), "OTHER", new BackgroundWorker { WorkerReportsProgress = true });
            Assert.NotEqual(0, btl.btl_status());
            btl.Dispose();
        }

        [Fact]
        public void HexFileIsPaddedAndHandedOutInBlocks()
        {
            Folder.Enter();
            var hex = new HexFile(WriteHex());
            byte[] data = hex.getDATA();
            Assert.Equal(new byte[] { 0x05, 0x05, 0x05, 0x05, 0x0F, 0x0F, 0x04, 0x04, 0x05, 0xAA, 0xFF }, data.Take(11));
            Assert.Equal(new byte[] { 0x11, 0x22 }, data.Skip(0x1000).Take(2));
            // Only 12 bytes were written and none of them is 0xFF, so all the rest keep the fill
            // value.
            Assert.Equal(0xF400 - 12, data.Count(b => b == 0xFF));
            Assert.Equal(data.Take(HexFile.BLOCK_SIZE), hex.getStartPacketData());

            // 0xF400 = 62464 is 16 blocks of 3840 plus 1024, so 18 calls get past the null that
            // follows the 17th piece.
            var lengths = Enumerable.Range(0, 18).Select(i => hex.getNextPacketData()).TakeWhile(p => p != null).Select(p => p.Length);
            Assert.Equal(Enumerable.Repeat(3840, 16).Concat(new[] { 1024 }), lengths);

            Assert.Equal(0, hex.checkData((byte[])data.Clone(), data.Length));
            byte[] changed = (byte[])data.Clone();
            changed[0x1001] = 0;
            Assert.Equal(1, hex.checkData(changed, changed.Length));
            // A length other than DATA_SIZE fails before any byte is compared.
            Assert.Equal(1, hex.checkData(data, 0x100));
        }

        [Fact]
        public void WizardFinishIsReadBackByTheNextStart()
        {
            Folder.Enter();
            var form = new Form1();
            form.Show();
            Assert.True(Folder.Field<TabControl>(form, "tabControl1").Visible);
            Folder.Field<TextBox>(form, "textBox19").Text = "Porch";
            Folder.Field<CheckBox>(form, "checkBox21").Checked = true;
            Folder.Field<CheckBox>(form, "checkBox23").Checked = true;
            Folder.Field<ComboBox>(form, "comboBox12").SelectedIndex = 2;
            Folder.Field<TabControl>(form, "tabControl1").SelectedIndex = 4;
            // Tab 4 is selected before button12 is clicked, and any dialog the click opens is
            // closed by ClosingDialogs.
            Folder.ClosingDialogs(() => Folder.Field<Button>(form, "button12").PerformClick());
            form.Dispose();

            var next = new Form1();
            next.Show();
            // The next start in the same folder hides the wizard tabs and shows the entered values
            // in differently named controls.
            Assert.False(Folder.Field<TabControl>(next, "tabControl1").Visible);
            Assert.Equal("Porch", Folder.Field<TextBox>(next, "textBox1").Text);
            Assert.True(Folder.Field<CheckBox>(next, "checkBox7").Checked);
            Assert.False(Folder.Field<CheckBox>(next, "checkBox9").Checked);
            Assert.True(Folder.Field<CheckBox>(next, "checkBox17").Checked);
            Assert.Equal(2, Folder.Field<ComboBox>(next, "comboBox1").SelectedIndex);
            next.Dispose();
        }

        [Fact]
        public void SettingsAndTextsKeepQuotesAndRepeatedKeys()
        {
            // config.cnf now holds PIN='1234' and then PIN='12=3'4'. The later line wins and keeps
            // its inner = and quote.
            Folder.Enter("PIN='12=3'4'");
            File.WriteAllText("languages/xx.lng", "A='it's a=b'\nB='next'\n");
            Languages text = null;
            // The code XX finds the file written as xx.lng.
            Folder.ClosingDialogs(() => text = new Languages("XX"));
            Assert.Equal("it's a=b", text.text("A"));
            Assert.Equal("next", text.text("B"));
            Assert.Equal("12=3'4", new FileDataParser("config.cnf").text("PIN"));
        }

        [Fact]
        public void PacketsAreResentUntilEchoedAndGivenUpAfterFourSends()
        {
            var packets = new PacketChecker();
            Assert.True(packets.addPacket("W00"));
            Assert.False(packets.addPacket("W00"));
            // Each getNext counts as a send. After the fourth, exceetedPacket hands back W00 and
            // the checker holds no packet.
            for (int i = 0; i < 4; i++)
            {
                Assert.Null(packets.exceetedPacket());
                Assert.Equal("W00", packets.getNext());
            }
            Assert.Equal("W00", packets.exceetedPacket());
            Assert.False(packets.containsPacket());

            packets.addPacket("W01");
            packets.getNext();
            Assert.True(packets.removePacket("W01"));
            // A second removal of the same packet finds nothing pending.
            Assert.False(packets.removePacket("W01"));
        }

        [Fact]
        public void ShorterValueClearsTheRestOfItsField()
        {
            var record = new DataPreprocessor();
            record.addDataString(0, "Kitchen", 32);
            record.addDataString(0, "Hall", 32);
            // The 28 characters after Hall are (char)255, not the chen left over from Kitchen.
            Assert.Equal("Hall" + new string((char)255, 28), record.getData(0, 32));
        }
    }
}
