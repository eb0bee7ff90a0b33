/*
 * Tests the factory ROM binary writer and the layout of the control box ROM struct. The Int and
 * Str helpers build typed variants that FacBinParser.SetAttr stores, and SaveToBin writes them to
 * a file that the tests reread byte by byte.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using iDetector;
using Xunit;

namespace iDetector.Tests
{
    public class FactoryTests
    {
        /// <summary>
        /// This builds an integer variant by setting the type tag and the value field together.
        /// </summary>
        static TelmeNiaVariant Int(int n)
        {
            TelmeNiaVariant v = new TelmeNiaVariant();
            v.vt = TELMENIA_VAR_TYPE.TELMENIA_VAR_INT;
            v.val.nVal = n;
            return v;
        }

        static TelmeNiaVariant Str(string s)
        {
            TelmeNiaVariant v = new TelmeNiaVariant();
            v.vt = TELMENIA_VAR_TYPE.TELMENIA_VAR_STRING;
            v.val.strVal = s;
            return v;
        }

        [Fact]
        public void SaveToBin_WritesRowsIntoDataAndMask()
        {
            // The saved file is 1024 bytes: 512 data bytes followed by a 512-byte mask, where the
            // byte at offset+512 marks a field as changeable (0xFF) or fixed (0).
            FacBinParser parser = new FacBinParser(0);
            parser.SetAttr(SdkInterface.Attr_FROM_ProductNo, Int(0x1234));   // model: 2 bytes at 0, fixed
            parser.SetAttr(3086, Int(7));                      // 1 byte at 40, changeable
            // For example, 0x00030010 splits into 0x0010 at 71 and 0x0003 at 290, both read back
            // as little-endian 16-bit values.
            parser.SetAttr(3023, Int(0x00030010));             // low half at 71, high half at 290
            parser.SetAttr(SdkInterface.Attr_FROM_SrcIP_W, Str("192.168.1.20"));   // IP at 95
            // The 12 hex digits are packed into 6 bytes, two digits per byte.
            parser.SetAttr(SdkInterface.Attr_FROM_SrcMAC_W, Str("0011223344AA"));  // MAC at 99
            parser.SetAttr(3117, Int(5));                      // 14-byte field, a 4-byte value

            string path = Path.GetTempFileName();
            parser.SaveToBin(path);
            byte[] bin = File.ReadAllBytes(path);
            File.Delete(path);

            Assert.Equal(1024, bin.Length);
            Assert.Equal(0x1234, BitConverter.ToUInt16(bin, 0));
            // The model field is fixed, so its mask byte stays 0.
            Assert.Equal(0, bin[512 + 0]);
            Assert.Equal(7, bin[40]);
            Assert.Equal(0xFF, bin[512 + 40]);
            Assert.Equal(0x0010, BitConverter.ToUInt16(bin, 71));
            Assert.Equal(3, BitConverter.ToUInt16(bin, 290));
            Assert.Equal(new byte[] { 192, 168, 1, 20 }, new ArraySegment<byte>(bin, 95, 4));
            Assert.Equal(new byte[] { 0x00, 0x11, 0x22, 0x33, 0x44, 0xAA }, new ArraySegment<byte>(bin, 99, 6));
            // The 4-byte value sits at the start of the 14-byte field at 202, whose last byte is
            // 215.
            Assert.Equal(5, BitConverter.ToInt32(bin, 202));
            Assert.Equal(0xFF, bin[512 + 215]);
            // Byte 216 lies just past that field and stays untouched.
            Assert.Equal(0, bin[216]);
        }

        [Fact]
        public void SaveToBin_SkipsAnIpWithFewerThanFourParts()
        {
            FacBinParser parser = new FacBinParser(0);
            parser.SetAttr(SdkInterface.Attr_FROM_SrcIP_W, Str("192.168.1"));
            parser.SetAttr(3086, Int(7));

            string path = Path.GetTempFileName();
            parser.SaveToBin(path);
            byte[] bin = File.ReadAllBytes(path);
            File.Delete(path);

            // A three-part IP leaves its 4 bytes at zero.
            Assert.Equal(new byte[4], new ArraySegment<byte>(bin, 95, 4));
            // The field written after the bad IP is still saved, so a skipped IP does not end the
            // save.
            Assert.Equal(7, bin[40]);
        }

        [Fact]
        public void CtrlBoxParams_MarshalTo128BytesWithTheDetectorPortAt34()
        {
            IDCCtrlBoxParams rom = new IDCCtrlBoxParams();
            rom.strSN = new byte[20];
            rom.strDgSN = new byte[8];
            rom.byReserved = new byte[80];
            rom.usDetPort = 0x1234;
            rom.ucDgVerS = 9;

            // The marshaled size is read from the struct layout rather than assumed, and the
            // assertions below check it against 128.
            int size = Marshal.SizeOf(typeof(IDCCtrlBoxParams));
            IntPtr p = Marshal.AllocHGlobal(size);
            // The buffer was just allocated and holds no earlier structure, so there is nothing to
            // delete first.
            Marshal.StructureToPtr(rom, p, false);
            byte[] bytes = new byte[size];
            Marshal.Copy(p, bytes, 0, size);
            Marshal.FreeHGlobal(p);

            Assert.Equal(128, size);
            // The popup window's copy of the struct has to marshal to the same 128 bytes.
            Assert.Equal(128, Marshal.SizeOf(typeof(iDetector.PopupWnds.IDCCtrlBoxParams)));
            // The port's bytes have to land at offset 34 (0x34, 0x12 in little-endian order), and
            // the version byte at 39.
            Assert.Equal(0x1234, BitConverter.ToUInt16(bytes, 34));
            Assert.Equal(9, bytes[39]);
        }
    }
}
