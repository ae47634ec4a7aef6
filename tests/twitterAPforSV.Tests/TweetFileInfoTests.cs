/*
 * Checks that a TweetFileInfo index entry survives an XmlSerializer round trip of
 * List<TweetFileInfo>, comparing log strings and name-based equality.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using twitterAPforSV.Model;
using Xunit;

namespace twitterAPforSV.Tests
{
    public class TweetFileInfoTests
    {
        [Fact]
        public void IndexEntriesRoundTripThroughXmlSerializerAsTheArchiveIndexWritesThem()
        {
            var entry = new TweetFileInfo();
            entry.Set("TWR00001_20240105100000_0000000000000001", TweetFileInfo.FileTypeValue.NewKey, true,
                      1UL, 99UL, new DateTime(2024, 1, 5, 10, 0, 0), new DateTime(2024, 1, 5, 11, 30, 0));
            var serializer = new XmlSerializer(typeof(List<TweetFileInfo>));
            var stream = new MemoryStream();
            serializer.Serialize(stream, new List<TweetFileInfo> { entry });
            // Rewinds so Deserialize reads from the start of what was written.
            stream.Position = 0;

            var back = ((List<TweetFileInfo>)serializer.Deserialize(stream))[0];

            Assert.Equal(entry.ToLogString(), back.ToLogString());
            // An entry with only FileName set must match, so EqByName is checked on the name.
            Assert.True(back.EqByName(new TweetFileInfo { FileName = entry.FileName }));
        }
    }
}
