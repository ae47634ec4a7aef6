/*
 * Checks the MarshalTool conversions between .NET values and the host's message formats: a
 * DateTime survives a round trip through a SYSTEMTIME, DateTime.MinValue and an all-zero
 * SYSTEMTIME both stand for "no time", numeric host status codes map to SVStatus, and a path
 * written into a zero-filled byte buffer reads back whole or without its extension.
 */
using System;
using twitterAPforSV.Control;
using Xunit;

namespace twitterAPforSV.Tests
{
    /// <summary>
    /// MarshalTool's conversions that the host messages rest on.
    /// </summary>
    public class MarshalToolTests
    {
        [Fact]
        public void DateTimeGoesToSystemTimeAndBack()
        {
            var time = new DateTime(2024, 1, 5, 23, 59, 58, 123);

            Assert.Equal(time, MarshalTool.ToConvertDateTime(MarshalTool.ToConvertSystemTime(time)));
        }

        [Fact]
        public void MinValueAndAnAllZeroSystemTimeStandForNoTime()
        {
            var none = MarshalTool.ToConvertSystemTime(DateTime.MinValue);

            // DateTime.MinValue is written as zero year, month and day, so their sum is 0, and
            // that all-zero value reads back as the default DateTime rather than MinValue's
            // fields.
            Assert.Equal(0, none.wYear + none.wMonth + none.wDay);
            Assert.Equal(new DateTime(), MarshalTool.ToConvertDateTime(none));
        }

        /// <summary>
        /// Codes 0 to 3 map one to one; an unlisted code such as 9 falls back to Live.
        /// </summary>
        [Theory]
        [InlineData(0u, AppConst.SVStatus.Wait)]
        [InlineData(1u, AppConst.SVStatus.Live)]
        [InlineData(2u, AppConst.SVStatus.TimeShift)]
        [InlineData(3u, AppConst.SVStatus.Playing)]
        [InlineData(9u, AppConst.SVStatus.Live)]
        public void HostStatusCodesMapToSVStatus(uint code, AppConst.SVStatus expected)
        {
            Assert.Equal(expected, MarshalTool.ToSVStatus(code));
        }

        [Fact]
        public void ShiftJisPathBufferGivesThePathWithoutExtension()
        {
            var buffer = new byte[64];
            MarshalTool.SetByte(@"f:\録画\6060pri.svd", ref buffer);

            Assert.Equal(@"f:\録画\6060pri", MarshalTool.ToFilePath(buffer));
            Assert.Equal(@"f:\録画\6060pri.svd", MarshalTool.ToString(buffer));
            // An all-zero buffer holds no path, so ToFilePath returns an empty string rather than
            // throwing.
            Assert.Equal(string.Empty, MarshalTool.ToFilePath(new byte[8]));
        }
    }
}
