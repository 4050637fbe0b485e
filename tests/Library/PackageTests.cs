/*
 * Checks the IM wire format. IMDataPackage builds packet bytes from a header and a body, and
 * PackageFitter parses a byte buffer back into one packet. The fitter reports success, a need for
 * more bytes, illegal data or a version mismatch. The tests build packets, cut or damage copies of
 * them, and check the result the fitter gives.
 */
using com.ralvitec.net.im;
using com.ralvitec.net.im.Package;
using Xunit;

namespace FChat.Tests.Library
{
    public class PackageTests
    {
        /// <summary>
        /// The length may be shorter than the array, to stand for a partly received buffer.
        /// </summary>
        private static PackageFitter fitter(byte[] bytes, int length)
        {
            return new PackageFitter(bytes, length);
        }

        [Fact]
        public void MadePacketParsesBack()
        {
            byte[] body = Setting.chBytes("{\"text\":\"你好\"}");
            IMDataPackage made = IMDataPackage.makePackageByMessageType(IMPackageHeader.__MESSAGETYPE_MESSAGE, body);
            byte[] bytes = made.getAPackageBytes();

            PackageFitter f = fitter(bytes, bytes.Length);
            Assert.Equal(ParsePackageResultType.Success, f.ParseAPackage());
            IMDataPackage parsed = (IMDataPackage)f.getAPackage();
            Assert.Equal(IMPackageHeader.__MESSAGETYPE_MESSAGE, parsed.header.messageType);
            Assert.Equal(body, parsed.body.getBytes());
            // getPackageSize gives the number of bytes the packet took, here the whole buffer.
            Assert.Equal(bytes.Length, f.getPackageSize());
        }

        [Fact]
        public void HeaderOnlyPacketParsesBack()
        {
            IMDataPackage made = new IMDataPackage();
            // A heartbeat with a null body gives the smallest packet, the 9-byte header alone.
            made.compositePackage(new IMPackageHeader { messageType = IMPackageHeader.__MESSAGETYPE_HEARTBEAT }, null);
            byte[] bytes = made.getAPackageBytes();
            Assert.Equal(9, bytes.Length);

            PackageFitter f = fitter(bytes, bytes.Length);
            Assert.Equal(ParsePackageResultType.Success, f.ParseAPackage());
            Assert.Equal(IMPackageHeader.__MESSAGETYPE_HEARTBEAT, ((IMDataPackage)f.getAPackage()).header.messageType);
            Assert.Equal(9, f.getPackageSize());
        }

        [Fact]
        public void FitterWaitsForShortOrIncompleteData()
        {
            byte[] bytes = IMDataPackage.makePackageByMessageType(IMPackageHeader.__MESSAGETYPE_MESSAGE, Setting.chBytes("abcdef")).getAPackageBytes();
            // Eight bytes are fewer than the 9-byte header, and one byte short of the full packet
            // leaves the body incomplete; in both cases the fitter waits for more data rather than
            // failing.
            Assert.Equal(ParsePackageResultType.LengthNotEnough, fitter(bytes, 8).ParseAPackage());
            Assert.Equal(ParsePackageResultType.LengthNotEnough, fitter(bytes, bytes.Length - 1).ParseAPackage());
        }

        [Fact]
        public void FitterRefusesBadFlagChecksumAndVersion()
        {
            byte[] good = IMDataPackage.makePackageByMessageType(IMPackageHeader.__MESSAGETYPE_MESSAGE, Setting.chBytes("abcdef")).getAPackageBytes();

            // Each damaged copy changes one thing: the first byte, one bit of the last byte, or
            // byte 5. The first two are refused as illegal data and the third as a version
            // mismatch.
            byte[] badFlag = (byte[])good.Clone();
            badFlag[0] = 0x00;
            Assert.Equal(ParsePackageResultType.DataIllegal, fitter(badFlag, badFlag.Length).ParseAPackage());

            byte[] badCheck = (byte[])good.Clone();
            badCheck[good.Length - 1] ^= 0x01;
            Assert.Equal(ParsePackageResultType.DataIllegal, fitter(badCheck, badCheck.Length).ParseAPackage());

            byte[] badVersion = (byte[])good.Clone();
            badVersion[5] = 0x02;
            Assert.Equal(ParsePackageResultType.VersionMismatch, fitter(badVersion, badVersion.Length).ParseAPackage());
        }

        [Fact]
        public void ErrorInfoGivesTableTextOrUnknown()
        {
            // A known code gives its table text; an unknown code gives a fixed prefix followed by
            // the code.
            Assert.Equal("发送通道未建立", new IMErrorInfo(20030).getErrorMessage());
            Assert.Equal("未知错误:12345", IMErrorInfo.getInfoByCode(12345));
        }
    }
}
