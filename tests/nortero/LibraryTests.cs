/*
 * Covers small helpers from the nortero library: parsing and formatting in DateTimeConverter, the
 * folder paths and temporary folders from AppFolders, and the Singleton base class.
 */
using System;
using System.IO;
using nortero.Framework.Text;
using nortero.IO;
using nortero.Patterns;
using Xunit;

namespace TwoDnsClient.Tests.nortero
{
    public class DateTimeConverterTests
    {
        /// <summary>
        /// The format is chosen by the length of the text: 14 digits give date and time, 8 digits
        /// give a date at midnight, and the 19-character form with separators is read as yyyy-MM-dd
        /// HH:mm:ss.
        /// </summary>
        [Theory]
        [InlineData("20261213145530", 2026, 12, 13, 14, 55, 30)]
        [InlineData("20261213", 2026, 12, 13, 0, 0, 0)]
        [InlineData("2026-12-13 14:55:30", 2026, 12, 13, 14, 55, 30)]
        public void ChoosesFormatByLength(string text, int year, int month, int day, int hour, int minute, int second)
        {
            Assert.Equal(new DateTime(year, month, day, hour, minute, second), DateTimeConverter.FromString(text, false));
        }

        [Fact]
        public void DBStringRoundTripAndUnparsable()
        {
            DateTime time = new DateTime(2026, 12, 13, 14, 55, 30);
            Assert.Equal(time, DateTimeConverter.FromDBString(DateTimeConverter.ToDBString(time)));
            // Text that fits no format gives DateTime.MinValue instead of throwing.
            Assert.Equal(DateTime.MinValue, DateTimeConverter.FromString("kein Datum", false));
        }

        [Fact]
        public void NowUTCIsUtc()
        {
            DateTime now = DateTimeConverter.NowUTC;
            Assert.Equal(DateTimeKind.Utc, now.Kind);
            // Allows up to five seconds between the two clock reads.
            Assert.True((DateTime.UtcNow - now).TotalSeconds < 5);
        }
    }

    public class AppFoldersTests
    {
        [Fact]
        public void FoldersUnderCommonAppDataAndFreshTemporary()
        {
            // GetAppFolder joins its parts under the machine-wide CommonApplicationData folder.
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "a", "b"),
                AppFolders.GetAppFolder("a", "b"));
            string first = AppFolders.CreateTemporaryDirectory();
            string second = AppFolders.CreateTemporaryDirectory();
            // Each call creates a new directory that already exists when returned; the other tests
            // rely on this for isolated files.
            Assert.NotEqual(first, second);
            Assert.True(Directory.Exists(first) && Directory.Exists(second));
        }
    }

    public class SingletonTests
    {
        private class Single : Singleton<Single>
        {
            private Single()
            { }
        }

        /// <summary>
        /// This class has a public constructor, which Singleton rejects on the first GetInstance
        /// call with a FormatException.
        /// </summary>
        private class PublicOnly : Singleton<PublicOnly>
        {
            public PublicOnly()
            { }
        }

        [Fact]
        public void OneInstanceAndNonPublicConstructorRequired()
        {
            // Repeated calls return the same object, which is built through the private
            // constructor.
            Assert.Same(Single.GetInstance(), Single.GetInstance());
            Assert.Throws<FormatException>(() => PublicOnly.GetInstance());
        }
    }
}
