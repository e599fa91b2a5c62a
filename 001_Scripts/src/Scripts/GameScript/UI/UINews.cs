/*
 * Data for news items: TNews keeps each text in three language variants and exposes the one
 * matching the current language, plus a parsed date and an image address.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RENNOTIA
{
	[Serializable]
	public class TNews
	{
		public string TitleTW, TitleCN, TitleEN;
		public string KindTW, KindCN, KindEN;
		public string ContentTW, ContentCN, ContentEN;
		public string EventURL;
		public string ImageUUID, ImageName;
		public string Time;
		

		public DateTime UpdateDate 
		{ 
			get
			{
				// Parsed on every read with the current culture; a null or unparseable Time
				// throws.
				return DateTime.Parse(Time);
			}
		}

		public string ImageURL
		{
			get
			{
				// Empty unless both parts are set; the host depends on SGData.IsChinaVersion.
				if (string.IsNullOrEmpty(ImageUUID) || string.IsNullOrEmpty(ImageName))
					return string.Empty;

				if (SGData.IsChinaVersion)
					return "http://cn.news-host.example:15000/uploads/" + ImageUUID + "/" + ImageName;
				
				return "https://support.news-host.example/uploads/" + ImageUUID + "/" + ImageName;
			}
		}

		public string Title 
		{
			get 
			{ 
				switch (SGTextConst.Language)
				{
				case ESGLanguage.TW: return TitleTW;
				case ESGLanguage.CN: return TitleCN;
				// Any language other than TW or CN falls back to the English text.
				default			   : return TitleEN;
				}
			}
		}

		public string Kind
		{ 
			get 
			{ 
				switch (SGTextConst.Language)
				{
				case ESGLanguage.TW: return KindTW;
				case ESGLanguage.CN: return KindCN;
				default			   : return KindEN;
				}
			}
		}

		public string Content
		{ 
			get 
			{ 
				switch (SGTextConst.Language)
				{
				case ESGLanguage.TW: return ContentTW;
				case ESGLanguage.CN: return ContentCN;
				default			   : return ContentEN;
				}
			}
		}
	}

	[Serializable]
	public class SGNews
	{
		public TNews[] News;
	}
}
