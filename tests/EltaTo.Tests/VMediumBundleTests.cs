using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Alvotor.Utilities.Extensions;
using EltaTo.Media.Extensions;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;
using Xunit;

namespace EltaTo.Tests
{
    public class VMediumBundleTests
    {
        private static VMediumBundle Bundle(string title, params DiscIdentifier[] ids)
        {
            VSeries series = new VSeries("Heat", "Heat (1995)") { Guid = Guid.NewGuid(), Description = "Crime" };
            VProgram program = new VProgram { Guid = Guid.NewGuid(), TitleSort = title, Series = series.Guid, Plot = "A heist.", Review = "Taut.", AudienceRating = AudienceRating.R };
            program.ParticipantAdd("Pacino;;Al;", ParticipantKind.Actor);
            VMedium medium = new VMedium(title, title + " Disc") { Guid = Guid.NewGuid(), Kind = MediumKind.BD, DiscNumber = 1 };
            medium.DiscIDs.AddRange(ids);
            medium.Programs.Add(program.Guid);
            VMediumBundle bundle = new VMediumBundle { Medium = medium };
            bundle.Programs.Add(program);
            bundle.Series.Add(series);
            return bundle;
        }

        [Fact]
        public void BundleWrittenAsXmlReadsBackAndSortsByDiscIdMatch()
        {
            DiscIdentifier upc = new DiscIdentifier("0123456789012", DiscIDKind.UPC);
            DiscIdentifier asin = new DiscIdentifier("B000ABCDEF", DiscIDKind.ASIN);
            VMediumBundle bundle = Bundle("Heat", upc, asin);

            // As a data contract (how the identification service hands bundles over).
            DataContractSerializer serializer = new DataContractSerializer(typeof(VMediumBundle));
            MemoryStream stream = new MemoryStream();
            serializer.WriteObject(stream, bundle);
            stream.Position = 0;
            VMediumBundle read = (VMediumBundle)serializer.ReadObject(stream);
            Assert.Equal(bundle.Medium.Guid, read.Medium.Guid);
            Assert.Equal("Heat Disc", read.Medium.TitleDisplay);
            Assert.Equal(bundle.Medium.Programs, read.Medium.Programs);
            Assert.Equal(2, read.Medium.MatchScore(new List<DiscIdentifier> { upc, asin }));
            Assert.Equal("A heist.", read.FindProgramByGuid(bundle.Programs[0].Guid).Plot);
            Assert.Equal("Taut.", read.FindProgramByGuid(bundle.Programs[0].Guid).Review);
            Assert.Equal("Heat (1995)", read.FindSeriesByGuid(bundle.Series[0].Guid).TitleDisplay);

            // As the medium's metadata file (read back by the media server's VDatabase.ReadMedium,
            // through the same element extensions).
            using (TempFolder temp = new TempFolder())
            {
                FileInfo file = new FileInfo(Path.Combine(temp.Directory.FullName, "Heat.xml"));
                bundle.Write(file);
                XmlDocument xdoc = new XmlDocument();
                xdoc.Load(file.FullName);
                XmlElement xmedium = xdoc.DocumentElement;
                Assert.Equal(bundle.Medium.Guid, xmedium.GetAttribute_AsGuid("guid"));
                Assert.Equal(MediumKind.BD, xmedium.GetAttribute_AsMediumKind("kind"));
                List<DiscIdentifier> ids = xmedium.GetChildElement("discids").GetElementsByTagName("discid").Cast<XmlElement>()
                    .Select(x => x.GetElement_AsDiscIdentifier("discid")).ToList();
                Assert.Equal(new[] { "UPC:0123456789012", "ASIN:B000ABCDEF" }, ids.Select(i => i.ToString()).ToArray());
                XmlElement xprogram = xmedium.GetChildElement("program");
                Assert.Equal(bundle.Programs[0].Guid, xprogram.GetAttribute_AsGuid("guid"));
                Assert.Equal(AudienceRating.R, xprogram.GetAttribute_AsAudienceRating("rating"));
                Assert.Equal("A heist.", xprogram.GetChildElement("plot").GetText());
                Assert.Equal("Taut.", xprogram.GetChildElement("review").GetText());
                Assert.Equal(ParticipantKind.Actor, xprogram.GetChildElement("participants").GetChildElement("participant").GetAttribute_AsParticipantKind("kind"));
                Assert.Equal("Heat (1995)", xprogram.GetChildElement("series").GetAttribute("display"));
            }

            // A deep copy's bookmarks are its own.
            VProgram copy = bundle.Programs[0].DeepClone();
            copy.Bookmarks.Start = new Media.Video.Bookmarks.VBookmark();
            Assert.Null(bundle.Programs[0].Bookmarks.Start);

            // Best disc-ID match first.
            VMediumBundle none = Bundle("Ronin");
            VMediumBundle one = Bundle("Collateral", asin);
            VMediumBundle[] bundles = { none, one, bundle };
            VMediumBundle.SortByMatchingIDs(bundles, new List<DiscIdentifier> { new DiscIdentifier("0123456789012", DiscIDKind.UPC), new DiscIdentifier("b000abcdef", DiscIDKind.ASIN) });
            Assert.Equal(new[] { "Heat", "Collateral", "Ronin" }, bundles.Select(b => b.Medium.Title).ToArray());
        }
    }
}
