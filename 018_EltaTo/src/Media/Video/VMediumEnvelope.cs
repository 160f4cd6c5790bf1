/*
 * Carries one medium, a list of programs and the guid of the primary program, serialized through
 * its private fields. PrimaryVProgram resolves that guid against the list on every read. Sort
 * orders the programs by series, then episode, then sort title.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using Alvotor.Utilities.Extensions;
using EltaTo.Media.Extensions;

namespace EltaTo.Media.Video
{
  [DataContract(Name = "VMediumEnvelope", Namespace = "http://www.alvotor.com/ams/2012")]
  public class VMediumEnvelope
  {
    /// <summary>
    /// The fields carry DataMember, so the serializer fills them directly while the private setters
    /// keep other code from replacing them.
    /// </summary>
    [DataMember]
    private VMedium _vmedium;

    public VMedium Medium { get { return _vmedium; } private set { _vmedium = value; } }

    [DataMember]
    private Guid _primaryVProgramGuid = Guid.Empty;

    public Guid PrimaryVProgramGuid { get { return _primaryVProgramGuid; } private set { _primaryVProgramGuid = value; } }

    /// <summary>
    /// Returns null when the guid is absent, as it is right after the two-argument constructor,
    /// which adds no programs.
    /// </summary>
    public VProgram PrimaryVProgram
    {
      get
      {
        foreach (VProgram vprogram in Programs)
        {
          if (vprogram.Guid.Equals(_primaryVProgramGuid)) return vprogram;
        }
        return null;
      }
    }

    [DataMember]
    private List<VProgram> _vprograms = new List<VProgram>();

    public List<VProgram> Programs { get { return _vprograms; } private set { _vprograms = value; } }

    public VProgram FindProgram(Guid programGuid)
    {
      foreach (VProgram vprogram in Programs)
      {
        if (vprogram.Guid.Equals(programGuid)) return vprogram;
      }
      return null;
    }

    public VMediumEnvelope()
    { // needed for serializer/deserializer
    }

    public VMediumEnvelope(Guid primaryVProgramGuid, VMedium vmedium)
    {
      PrimaryVProgramGuid = primaryVProgramGuid;
      Medium = vmedium;
    }

    public void Sort()
    {
      Programs.Sort(new VProgramSETComparer());
    }

    private class VProgramSETComparer : IComparer<VProgram>
    {
      /// <summary>
      /// A null on either side compares as equal. Example: same series with episodes 2 and 1 puts
      /// episode 1 first, and equal episodes fall back to TitleSort.
      /// </summary>
      public int Compare(VProgram x, VProgram y)
      {
        if (x == null) return 0;
        if (y == null) return 0;
        int compared = x.Series.CompareTo(y.Series);
        if (compared == 0)
        {
          compared = x.Episode.CompareTo(y.Episode);
          if (compared == 0)
          {
            compared = x.TitleSort.CompareTo(y.TitleSort);
          }
        }
        return compared;
      }
    }
  }
}
