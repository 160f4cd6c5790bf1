/*
 * Classifies a StreamCodingType as video, audio, graphics or text through four independent
 * predicates. Each predicate checks a fixed list of enum members, and no listed member appears in
 * more than one list.
 */
namespace Alvotor.Bluray.Elements
{
    public static class StreamCodingTypeHelper
    {
        /// <summary>
        /// Returns false for Unknown and for any number cast to the enum that is not a listed
        /// member, since only the listed cases return true.
        /// </summary>
        public static bool IsVideo(StreamCodingType streamCodingType)
        {	
            switch (streamCodingType)
            {	
                case StreamCodingType.Video_MPEG1:
                case StreamCodingType.Video_MPEG2:
                case StreamCodingType.Video_MPEG4_AVC:
                case StreamCodingType.Video_SMTPE_VC1:
                   return true;
            }
			
            return false;
        }
		
        /// <summary>
        /// Primary and secondary audio codings both count as audio; this predicate does not tell
        /// them apart.
        /// </summary>
        public static bool IsAudio(StreamCodingType streamCodingType)
        {	
            switch (streamCodingType)
            {	
                case StreamCodingType.Audio_Primary_MPEG1:
				case StreamCodingType.Audio_Primary_MPEG2:
				case StreamCodingType.Audio_Primary_LPCM:
				case StreamCodingType.Audio_Primary_Dolby_Digital:
				case StreamCodingType.Audio_Primary_DTS:
				case StreamCodingType.Audio_Primary_Dolby_TrueHD:
				case StreamCodingType.Audio_Primary_Dolby_DigitalPlus:
				case StreamCodingType.Audio_Primary_DTS_HD:
				case StreamCodingType.Audio_Primary_DTS_HD_Master:
                
				case StreamCodingType.Audio_Secondary_Dolby_DigitalPlus:
				case StreamCodingType.Audio_Secondary_DTS_HD:
                   return true;
            }
			
            return false;
        }
		
        public static bool IsGraphics(StreamCodingType streamCodingType)
        {	
            switch (streamCodingType)
            {	
                case StreamCodingType.Graphics_Presentation:
                case StreamCodingType.Graphics_Interactive:
                   return true;
            }
			
            return false;
        }
		
        /// <summary>
        /// Only Text_Subtitle qualifies; presentation and interactive graphics streams are reported
        /// by IsGraphics instead.
        /// </summary>
        public static bool IsText(StreamCodingType streamCodingType)
        {	
			if(streamCodingType == StreamCodingType.Text_Subtitle)
			{
					return true;
			}
			
            return false;
        }
    }
}
