/*
 * Holds a list of subtitles together with the one chosen as the default; both are set only through
 * the constructor.
 */
using System.Collections.Generic;

namespace Put.Io.Client.Android.Code.Classes.Entities
{
	public class SubtitleSettings
	{
		private Subtitle DefaultSubtitles;
		private List<Subtitle> AllSubtitles;

		public SubtitleSettings(List<Subtitle> allSubtitles, Subtitle defaultSubtitle)
		{
			DefaultSubtitles = defaultSubtitle;
			AllSubtitles = allSubtitles;
		}
	}
}
