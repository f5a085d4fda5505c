/*
 * Exposes localized display strings from embedded resources as static properties, one per resource
 * key. One ResourceManager is created on first use and shared by every property, and each getter
 * looks up its key against resourceCulture. ResourceService assigns Culture on a language change,
 * and since nothing is cached, the next read returns text in the new language. Entries missing for
 * a specific culture fall back to the neutral resources, and a key found in no file yields null.
 */
using System.Globalization;
using System.Resources;

namespace DORDARIO.DzIMAGE.DzImageViewer.I18n
{
    /// <summary>
    /// 表示文字列 (TextResources.resx: 英語, TextResources.ja-JP.resx: 日本語)
    /// </summary>
    public class TextResources
    {
        /// <summary>
        /// Null until the ResourceManager getter first runs; after that it is reused for every
        /// lookup.
        /// </summary>
        static ResourceManager resourceMan;
        /// <summary>
        /// Null means no explicit choice; it is passed as is to GetString, where null also means
        /// the current UI culture, so lookups and the Culture getter agree.
        /// </summary>
        static CultureInfo resourceCulture;

        public static ResourceManager ResourceManager
        {
            // The base name is this class's full name in its own assembly, so it must match the
            // embedded TextResources resource name, or lookups throw
            // MissingManifestResourceException.
            get { return resourceMan ?? (resourceMan = new ResourceManager(typeof(TextResources).FullName, typeof(TextResources).Assembly)); }
        }

        // 未設定の間は UI カルチャ
        public static CultureInfo Culture
        {
            // The models compare Culture.Name with ja-JP, so before any assignment they see the UI
            // culture's name.
            get { return resourceCulture ?? CultureInfo.CurrentUICulture; }
            // Assigning null makes both Culture and the lookups follow the thread's UI culture
            // again.
            set { resourceCulture = value; }
        }

        /// <summary>
        /// Each property reads, on every access, the resource whose key equals its own name;
        /// renaming one side without the other makes that getter return null.
        /// </summary>
        public static string s001_c01_no1004 => ResourceManager.GetString("s001_c01_no1004", resourceCulture);
        public static string s001_c01_no1009 => ResourceManager.GetString("s001_c01_no1009", resourceCulture);
        public static string s001_c50_no0001 => ResourceManager.GetString("s001_c50_no0001", resourceCulture);
        public static string s001_c50_no0002 => ResourceManager.GetString("s001_c50_no0002", resourceCulture);
        public static string s001_c50_no0003 => ResourceManager.GetString("s001_c50_no0003", resourceCulture);
        public static string s001_c50_no0004 => ResourceManager.GetString("s001_c50_no0004", resourceCulture);
        public static string s001_c50_no0005 => ResourceManager.GetString("s001_c50_no0005", resourceCulture);
        public static string s001_c50_no0006 => ResourceManager.GetString("s001_c50_no0006", resourceCulture);
        public static string s001_c99_no3001 => ResourceManager.GetString("s001_c99_no3001", resourceCulture);
        public static string s001_c99_no3002 => ResourceManager.GetString("s001_c99_no3002", resourceCulture);
        /// <summary>
        /// Lookups go by key string only, so the order and grouping of these properties mean
        /// nothing to the ResourceManager.
        /// </summary>
        public static string s002_c03_no0001 => ResourceManager.GetString("s002_c03_no0001", resourceCulture);
        public static string s002_c99_no0001 => ResourceManager.GetString("s002_c99_no0001", resourceCulture);
        public static string s002_c99_no0002 => ResourceManager.GetString("s002_c99_no0002", resourceCulture);
        public static string s003_c99_no1001 => ResourceManager.GetString("s003_c99_no1001", resourceCulture);
        public static string s003_c99_no1002 => ResourceManager.GetString("s003_c99_no1002", resourceCulture);
        public static string s004_c01_no0001 => ResourceManager.GetString("s004_c01_no0001", resourceCulture);
        public static string s004_c01_no0002 => ResourceManager.GetString("s004_c01_no0002", resourceCulture);
        public static string s004_c01_no0003 => ResourceManager.GetString("s004_c01_no0003", resourceCulture);
        public static string s004_c02_no0001 => ResourceManager.GetString("s004_c02_no0001", resourceCulture);
        public static string s004_c03_no0001 => ResourceManager.GetString("s004_c03_no0001", resourceCulture);
        public static string s004_c04_no0001 => ResourceManager.GetString("s004_c04_no0001", resourceCulture);
        public static string s004_c04_no0002 => ResourceManager.GetString("s004_c04_no0002", resourceCulture);
        /// <summary>
        /// A new key belongs in the neutral TextResources.resx, since that file is the fallback for
        /// any culture that lacks the entry.
        /// </summary>
        public static string s005_c01_no0001 => ResourceManager.GetString("s005_c01_no0001", resourceCulture);
        public static string s005_c03_no0001 => ResourceManager.GetString("s005_c03_no0001", resourceCulture);
        public static string s005_c04_no0001 => ResourceManager.GetString("s005_c04_no0001", resourceCulture);
        public static string s006_c02_no0001 => ResourceManager.GetString("s006_c02_no0001", resourceCulture);
        public static string s006_c03_no1001 => ResourceManager.GetString("s006_c03_no1001", resourceCulture);
        public static string s006_c03_no1002 => ResourceManager.GetString("s006_c03_no1002", resourceCulture);
        public static string s006_c03_no1003 => ResourceManager.GetString("s006_c03_no1003", resourceCulture);
        public static string s006_c03_no1004 => ResourceManager.GetString("s006_c03_no1004", resourceCulture);
        public static string s006_c04_no0001 => ResourceManager.GetString("s006_c04_no0001", resourceCulture);
        public static string s006_c04_no0002 => ResourceManager.GetString("s006_c04_no0002", resourceCulture);
        public static string s006_c04_no0003 => ResourceManager.GetString("s006_c04_no0003", resourceCulture);
        public static string s006_c04_no0004 => ResourceManager.GetString("s006_c04_no0004", resourceCulture);
        public static string s008_c02_no0001 => ResourceManager.GetString("s008_c02_no0001", resourceCulture);
        public static string s008_c02_no0002 => ResourceManager.GetString("s008_c02_no0002", resourceCulture);
        public static string s008_c03_no0004 => ResourceManager.GetString("s008_c03_no0004", resourceCulture);
        public static string s008_c03_no0005 => ResourceManager.GetString("s008_c03_no0005", resourceCulture);
        public static string s008_c03_no0006 => ResourceManager.GetString("s008_c03_no0006", resourceCulture);
        public static string s008_c03_no0007 => ResourceManager.GetString("s008_c03_no0007", resourceCulture);
        public static string s008_c03_no0008 => ResourceManager.GetString("s008_c03_no0008", resourceCulture);
        public static string s008_c03_no0012 => ResourceManager.GetString("s008_c03_no0012", resourceCulture);
        public static string s008_c03_no0016 => ResourceManager.GetString("s008_c03_no0016", resourceCulture);
        /// <summary>
        /// Returned by the Gender properties of VPatientsPictureStatus and VPicturesInformation
        /// when GenderFlag is 0.
        /// </summary>
        public static string s010_c02_no1002 => ResourceManager.GetString("s010_c02_no1002", resourceCulture);
        /// <summary>
        /// Returned by those Gender properties when GenderFlag is 1.
        /// </summary>
        public static string s010_c02_no1003 => ResourceManager.GetString("s010_c02_no1003", resourceCulture);
        public static string s011_c01_no0001 => ResourceManager.GetString("s011_c01_no0001", resourceCulture);
        public static string s011_c03_no0001 => ResourceManager.GetString("s011_c03_no0001", resourceCulture);
        public static string s011_c03_no0002 => ResourceManager.GetString("s011_c03_no0002", resourceCulture);
        public static string s011_c03_no0003 => ResourceManager.GetString("s011_c03_no0003", resourceCulture);
        public static string s011_c04_no0001 => ResourceManager.GetString("s011_c04_no0001", resourceCulture);
        public static string s012_c03_no0001 => ResourceManager.GetString("s012_c03_no0001", resourceCulture);
        public static string s012_c03_no0002 => ResourceManager.GetString("s012_c03_no0002", resourceCulture);
        public static string s012_c04_no0001 => ResourceManager.GetString("s012_c04_no0001", resourceCulture);
        public static string s013_c04_no0001 => ResourceManager.GetString("s013_c04_no0001", resourceCulture);
        public static string s014_c04_no0001 => ResourceManager.GetString("s014_c04_no0001", resourceCulture);
        public static string s015_c04_no0001 => ResourceManager.GetString("s015_c04_no0001", resourceCulture);
        public static string s016_c04_no0001 => ResourceManager.GetString("s016_c04_no0001", resourceCulture);
        public static string s020_c02_no0001 => ResourceManager.GetString("s020_c02_no0001", resourceCulture);
        public static string s020_c03_no0001 => ResourceManager.GetString("s020_c03_no0001", resourceCulture);
        public static string s020_c03_no0002 => ResourceManager.GetString("s020_c03_no0002", resourceCulture);
        public static string s020_c04_no0001 => ResourceManager.GetString("s020_c04_no0001", resourceCulture);
        public static string s021_c02_no0001 => ResourceManager.GetString("s021_c02_no0001", resourceCulture);
        public static string s021_c03_no0001 => ResourceManager.GetString("s021_c03_no0001", resourceCulture);
        public static string s021_c03_no0002 => ResourceManager.GetString("s021_c03_no0002", resourceCulture);
        public static string s021_c03_no0003 => ResourceManager.GetString("s021_c03_no0003", resourceCulture);
        public static string s021_c04_no0001 => ResourceManager.GetString("s021_c04_no0001", resourceCulture);
        public static string s021_c04_no0002 => ResourceManager.GetString("s021_c04_no0002", resourceCulture);
        public static string s022_c03_no0001 => ResourceManager.GetString("s022_c03_no0001", resourceCulture);
        public static string s022_c03_no0002 => ResourceManager.GetString("s022_c03_no0002", resourceCulture);
        public static string s022_c04_no0001 => ResourceManager.GetString("s022_c04_no0001", resourceCulture);
        public static string s023_c02_no0001 => ResourceManager.GetString("s023_c02_no0001", resourceCulture);
        public static string s023_c03_no0001 => ResourceManager.GetString("s023_c03_no0001", resourceCulture);
        public static string s023_c03_no0002 => ResourceManager.GetString("s023_c03_no0002", resourceCulture);
        public static string s023_c04_no0001 => ResourceManager.GetString("s023_c04_no0001", resourceCulture);
        public static string s023_c04_no0002 => ResourceManager.GetString("s023_c04_no0002", resourceCulture);
        public static string s024_c02_no0001 => ResourceManager.GetString("s024_c02_no0001", resourceCulture);
        public static string s024_c03_no0001 => ResourceManager.GetString("s024_c03_no0001", resourceCulture);
        public static string s024_c03_no0002 => ResourceManager.GetString("s024_c03_no0002", resourceCulture);
        public static string s024_c04_no0001 => ResourceManager.GetString("s024_c04_no0001", resourceCulture);
        public static string s025_c02_no0001 => ResourceManager.GetString("s025_c02_no0001", resourceCulture);
        /// <summary>
        /// Like every entry above, the value is in the culture set at the moment of the read, so
        /// text copied earlier does not change with the language.
        /// </summary>
        public static string s099_c01_no0001 => ResourceManager.GetString("s099_c01_no0001", resourceCulture);
    }
}
