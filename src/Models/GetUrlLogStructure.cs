/*
 * URL lookup data. It holds download URLs for the constants and the first, second and third data
 * sets, each with a static variant. It also holds flags for downloading data, static JSON and
 * resetting version data, the latest version per platform, a server data version, timeout and
 * retry settings, and the size of each JSON set.
 */
using System;

using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
	public class GetUrlLogStructure : ApiLogBase
	{
        public String version { get; set; }
        public String url { get; set; }
        public String DataDownloadUrl { get; set; }
        public String ConstantsDataDownloadUrl { get; set; }
        public String FirstDataDownloadUrl { get; set; }
        public String SecondDataDownloadUrl { get; set; }
        public String ThirdDataDownloadUrl { get; set; }
        public String StaticDownloadUrl { get; set; }
        public String StaticConstantsDataDownloadUrl { get; set; }
        public String StaticFirstDataDownloadUrl { get; set; }
        public String StaticSecondDataDownloadUrl { get; set; }
        public String StaticThirdDataDownloadUrl { get; set; }
        public Boolean ShouldDownloadData { get; set; }
        public Boolean IsStaticJsonDownload { get; set; }
        public String IOS_LATEST_VERSION { get; set; }
        public String ANDROID_LATEST_VERSION { get; set; }
        public int SERVER_DATA_VERSION { get; set; }
        public Boolean ShouldResetVersoinData { get; set; }
        public double TIME_OUT_COUNT { get; set; }
        public int MAX_JSON_DATA_RETRY_COUNT { get; set; }
        public int ConstJsonSize { get; set; }
        public int FirstJsonSize { get; set; }
        public int SecondJsonSize { get; set; }
        public int ThirdJsonSize { get; set; }

        /// <summary>
        /// Always returns ANDROID_LATEST_VERSION, whatever the platform.
        /// </summary>
        public string LATEST_VERSION
        {
            get
            {
                return ANDROID_LATEST_VERSION;
            }
        }
	}
}
