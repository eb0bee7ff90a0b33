/*
 * Keeps one process-wide SQLite connection to a country channel database and answers channel-list
 * lookups by country. The private constructor runs once through SingletonHolder's static
 * initializer, validates the file at WifiChannelLoader.WIFI_CHANNEL_IN_RUNPATH and leaves the
 * connection open. ChangeLoadPath later swaps in another file, falling back to the previous one
 * when it can. Lookups take a country name or code, normalized by GetCodeByFullName against the
 * Country table, or a numeric row Id. They read columns 2 to 8 of CountryChannel. bDBLoaded and
 * SQLitePath record which file is open, and Loaded exposes the flag.
 */
using System.Data.SQLite;
using System;
using System.Text;
using iDetector;
using System.Collections.Generic;
using System.Linq;

namespace iDetector
{
    public sealed class CountryChannelsDatabaseSingleton
    {
        /// <summary>
        /// Query methods never open this connection themselves, so it must already be open when
        /// they run.
        /// </summary>
        SQLiteConnection cn;
        /// <summary>
        /// Path of the currently loaded file, or empty when none is loaded; ChangeLoadPath reopens
        /// it as the fallback.
        /// </summary>
        string SQLitePath;

        bool bDBLoaded;

        public static CountryChannelsDatabaseSingleton Instance
        {
            get
            {
                return SingletonHolder.sInstance;
            }
        }

        /// <summary>
        /// Validation opens the connection, reads column 3 of rowid 1 in CountryChannel, and closes
        /// it again. Any exception, such as a missing table or too few columns, counts as invalid.
        /// A table without row 1 still passes, because the read loop then runs zero times.
        /// </summary>
        bool IsVaildDataBase(SQLiteConnection cn)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.Connection = cn;

            try
            {
                cn.Open();

                cmd.CommandText = "select * from CountryChannel where rowid = 1";

                var reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    string name = reader.GetString(3);
                }
                reader.Close();
                cn.Close();

                // Clearing the pools releases any pooled handles to the file.
                SQLiteConnection.ClearAllPools();

                // The connection is left closed on both outcomes, so callers must open it
                // themselves after a successful check.
                return true;
            } catch (Exception)
            {
                cn.Close();

                SQLiteConnection.ClearAllPools();

                return false;
            }
        }
        // 第一次访问才调用
        CountryChannelsDatabaseSingleton()
        {
            // A failure here only leaves bDBLoaded false and SQLitePath empty; nothing is thrown
            // to the first reader of Instance.
            string strValidChannelDataBaseFilePath = WifiChannelLoader.WIFI_CHANNEL_IN_RUNPATH;

            cn = new SQLiteConnection("data source=" + strValidChannelDataBaseFilePath);

            if(cn.State != System.Data.ConnectionState.Open)
                {
                    try
                    {
                        if (Utility.IsFileExisted(strValidChannelDataBaseFilePath))
                        {
                            if(!IsVaildDataBase(cn))
                            {
                                throw new Exception("DataBase File is Not Vaild.");
                            }
                            // This connection stays open for the singleton's lifetime, and every
                            // query uses it.
                            cn.Open();

                            bDBLoaded = true;
                            SQLitePath = strValidChannelDataBaseFilePath;
                            Log.Instance().Write("Open:{0}", SQLitePath);
                        }
                        else
                        {
                            bDBLoaded = false;
                            SQLitePath = "";
                        }
                    }
                    catch (Exception ex)
                    {
                        bDBLoaded = false;
                        SQLitePath = "";

                        Log.Instance().Write("Load Run Path DataBase File Error:{0}", ex.Message);
                    }
                }
        }

        public bool Loaded()
        {
            return bDBLoaded;
        }

        /// <summary>
        /// Returns true only when strPath validates and is opened. If strPath is missing, the
        /// method returns false when nothing was loaded before; otherwise it reopens the previous
        /// file and still throws. If strPath is invalid, it does the same: it reopens the previous
        /// file when one is loaded, and throws.
        /// </summary>
        public bool ChangeLoadPath(string strPath)
        {
            // The current connection is closed before the new path is checked. From here on, every
            // outcome must either reopen some file or leave nothing loaded.
            if (cn.State == System.Data.ConnectionState.Open)
            {
                cn.Close();
                SQLiteConnection.ClearAllPools();
                Log.Instance().Write("Close:{0}", SQLitePath);
            }
            try
            {
                if (Utility.IsFileExisted(strPath))
                {
                    // cn is replaced before validation, so a failed check has to rebuild it from
                    // SQLitePath to get the old file back.
                    cn = new SQLiteConnection("data source=" + strPath);
                    if (!IsVaildDataBase(cn))
                    {
                        if (bDBLoaded)
                        {
                            // Example: with "a.db" loaded and a corrupt "b.db" requested, "a.db"
                            // is revalidated and reopened, and the caller still receives an
                            // exception.
                            cn = new SQLiteConnection("data source=" + SQLitePath);
                            if (!IsVaildDataBase(cn))
                            {
                                // If the old file no longer validates either, nothing remains
                                // loaded.
                                bDBLoaded = false;
                                SQLitePath = "";

                                throw new Exception("DataBase File is Not Vaild.");
                            }
                            // The previous file stays loaded under its own path; the rejected
                            // path is reported as for a missing file.
                            cn.Open();
                            throw new Exception("DataBase File is Not Vaild.");
                        }
                        else
                        {
                            // bDBLoaded is already false on this branch, and cn now points at the
                            // rejected file but stays closed.
                            SQLitePath = "";

                            throw new Exception("DataBase File is Not Vaild.");
                        }
                        
                    }
                    // Only a valid strPath reaches this point.
                    cn.Open();

                    // 记录加载成功的路径
                    bDBLoaded = true;
                    SQLitePath = strPath;
                    Log.Instance().Write("Open:{0}", SQLitePath);
                }
                else
                {
                    if (bDBLoaded)
                    {
                        // cn may still be the connection closed at the top, so it is rebuilt from
                        // SQLitePath before reopening.
                        cn = new SQLiteConnection("data source=" + SQLitePath);
                        if (!IsVaildDataBase(cn))
                        {
                            bDBLoaded = false;
                            SQLitePath = "";
                        }
                        else
                        {
                            cn.Open();
                        }

                        throw new Exception("DataBase File is Not Vaild.");
                    }

                    return false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return true;
        }

        /// <summary>
        /// Any two-character string whose characters lie between 'A' and 'z' by code point passes,
        /// so lower-case "cn" passes as well as "CN". That range also covers the punctuation
        /// characters between 'Z' and 'a'. A null argument throws.
        /// </summary>
        private bool ValidCountryCodeAbbr(string countryCodeAbbr)
        {

            // 进入的 countryCode 是首字大写,缩写国家名称, 比如 CN 表示 中国
            if (countryCodeAbbr.Length == 2)
            {
                foreach (char c in countryCodeAbbr)
                {
                    if (c < 'A' || c > 'z')
                    {
                        return false;
                    }

                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 根据Name字段查询是否有 CountryCode 字段， 有就返回，没有则返回空字符串
        /// </summary>
        private string GetCodeByFullName(string fullName)
        {
            // An empty input comes back unchanged, and Get treats that as invalid input; a null
            // input throws here.
            if (fullName.Length == 0)
            {
                return fullName;
            }

            // Two-letter inputs skip the database entirely: "cn" returns "CN" without checking
            // that the code exists.
            if (ValidCountryCodeAbbr(fullName))
            {
                return fullName.ToUpper();
            }

            String strTmp = "";

            SQLiteCommand cmd = new SQLiteCommand();
            cmd.Connection = cn;

            // 首字母大写
            char frist = fullName[0];
            char bigCharFirst = frist;
            // Only an ASCII lower-case first letter is raised, so "china" becomes "China". The
            // rest of the string is untouched, so "CHINA" is queried as it is.
            if (frist >= 'a' && frist <= 'z')
            {
                bigCharFirst = Convert.ToChar(frist - 'a' + 'A');
            }


            String strBigFirstFullName = Convert.ToString(bigCharFirst);
            string strRest = fullName.Remove(0, 1);

            strBigFirstFullName += strRest;

            // The same value is matched against both the name and cnname columns. When several
            // rows match, column 3 of the last one wins; with no match, an empty string is
            // returned.
            cmd.CommandText = "select * from Country where name = @name or cnname = @name";
            cmd.Parameters.AddWithValue("@name", DecodeUtils.GBKToUTF8(strBigFirstFullName));
            var reader = cmd.ExecuteReader();

            while (reader.Read())
            {
                strTmp = reader.GetString(3);
            }
            reader.Close();

            return strTmp;
        }

        /// <summary>
        /// The name is resolved before the try block, so exceptions from GetCodeByFullName reach
        /// the caller. Only a SQLiteException from the channel query is caught, and it returns the
        /// still-empty result.
        /// </summary>
        public CountryChannels Get(string input)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.Connection = cn;

            input = GetCodeByFullName(input);

            CountryChannels tmp = new CountryChannels();
            tmp.Empty = true;

            if (input.Length == 0)
            {
                Console.WriteLine("Input Error!");
                return tmp;
            }

            cmd.CommandText = "select * from CountryChannel where CountryCode = @code";
            cmd.Parameters.AddWithValue("@code", input);
            try
            {
                var reader = cmd.ExecuteReader();


                // Columns 2 to 4 hold the low-frequency lists and 5 to 8 the high-frequency ones,
                // the same layout GetChannel indexes into. If several rows share the code, the
                // last row's values remain.
                while (reader.Read())
                {
                    //这里不处理ISO3166_1_A2字段的值
                    tmp.LowFrequency.HT20 = reader.GetString(2);
                    tmp.LowFrequency.HT40Plus = reader.GetString(3);
                    tmp.LowFrequency.HT40Minus = reader.GetString(4);
                    tmp.HighFrequency.HT20 = reader.GetString(5);
                    tmp.HighFrequency.HT40Plus = reader.GetString(6);
                    tmp.HighFrequency.HT40Minus = reader.GetString(7);
                    tmp.HighFrequency.HT80 = reader.GetString(8);
                }

                reader.Close();

                // Empty is cleared once the query has run, whether or not a row matched. An
                // unknown code therefore gives a non-empty result whose fields keep their
                // CountryChannels defaults.
                tmp.Empty = false;
                return tmp;

            }
            catch (SQLiteException ex)
            {
                Console.WriteLine(ex.Data);
                return tmp;
            }


        }

        public CountryChannels Get(int Enm_CountryCode)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.Connection = cn;
            CountryChannels tmp = new CountryChannels();
            tmp.Empty = true;

            // Accepted ids run from 1 to 0xFFFE. Zero, negatives, and 0xFFFF or more return the
            // empty result without running a query.
            if (Enm_CountryCode <= 0 || Enm_CountryCode >= 0xFFFF)
            {
                Console.WriteLine("Input Error!");
                return tmp;
            }
            // The id has already been range-checked, so the appended text is only digits; for
            // example, 12 gives "... where Id = 12".
            cmd.CommandText = "select * from CountryChannel where Id = " + Enm_CountryCode;
            try
            {
                var reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    //这里不处理ISO3166_1_A2字段的值
                    tmp.LowFrequency.HT20 = reader.GetString(2);
                    tmp.LowFrequency.HT40Plus = reader.GetString(3);
                    tmp.LowFrequency.HT40Minus = reader.GetString(4);
                    tmp.HighFrequency.HT20 = reader.GetString(5);
                    tmp.HighFrequency.HT40Plus = reader.GetString(6);
                    tmp.HighFrequency.HT40Minus = reader.GetString(7);
                    tmp.HighFrequency.HT80 = reader.GetString(8);
                }
                reader.Close();

                tmp.Empty = false;
                return tmp;

            }
            catch (SQLiteException ex)
            {
                Console.WriteLine(ex.Data);
                return tmp;
            }


        }

        public string GetChannel(string countryCode,
                           Enm_Wifi_Frequency freq,
                           Enm_Wifi_BandWidth bandwidth)
        {
            // The country is resolved as in Get(string), but an empty result is not rejected. The
            // query then runs with an empty code and returns "" unless some row has an empty
            // CountryCode.
            countryCode = GetCodeByFullName(countryCode);
            // index is the CountryChannel column to read. Every case below either sets it or
            // returns "", so the initial 1 is never used.
            int index = 1;

            // Example: High_Frequency with BandWidth_40MMinus selects column 7, the column Get
            // stores in HighFrequency.HT40Minus. BandWidth_80M exists only under High_Frequency,
            // so Low_Frequency with BandWidth_80M returns "".
            switch (freq)
            {
                case Enm_Wifi_Frequency.Low_Frequency:
                    {
                        switch (bandwidth)
                        {
                            case Enm_Wifi_BandWidth.BandWidth_20M:
                                index = 2;
                                break;
                            case Enm_Wifi_BandWidth.BandWidth_40MPlus:
                                index = 3;
                                break;
                            case Enm_Wifi_BandWidth.BandWidth_40MMinus:
                                index = 4;
                                break;
                            default:
                                return "";
                        }
                    }
                    break;
                case Enm_Wifi_Frequency.High_Frequency:
                    {
                        switch (bandwidth)
                        {
                            case Enm_Wifi_BandWidth.BandWidth_20M:
                                index = 5;
                                break;
                            case Enm_Wifi_BandWidth.BandWidth_40MPlus:
                                index = 6;
                                break;
                            case Enm_Wifi_BandWidth.BandWidth_40MMinus:
                                index = 7;
                                break;
                            case Enm_Wifi_BandWidth.BandWidth_80M:
                                index = 8;
                                break;
                            default:
                                return "";
                        }
                        break;
                    }
                default:
                    return "";
            }

            SQLiteCommand cmd = new SQLiteCommand();
            cmd.Connection = cn;

            cmd.CommandText = "select * from CountryChannel where CountryCode = @code";
            cmd.Parameters.AddWithValue("@code", countryCode);

            

            // Unlike Get, nothing here catches exceptions, so a closed connection or a SQL error
            // reaches the caller. When several rows match, the last row's value is returned.
            var reader = cmd.ExecuteReader();

            string result = "";

            while (reader.Read())
            {
                result = reader.GetString(index);
            }
            reader.Close();

            return result;
        }

        public string GetChannel(int Enm_CountryCode,
                       Enm_Wifi_Frequency freq,
                       Enm_Wifi_BandWidth bandwidth)
        {
            // Unlike Get(int), the id is not range-checked; an id with no row just returns "".
            int index = 1;

            switch (freq)
            {
                case Enm_Wifi_Frequency.Low_Frequency:
                    {
                        switch (bandwidth)
                        {
                            case Enm_Wifi_BandWidth.BandWidth_20M:
                                index = 2;
                                break;
                            case Enm_Wifi_BandWidth.BandWidth_40MPlus:
                                index = 3;
                                break;
                            case Enm_Wifi_BandWidth.BandWidth_40MMinus:
                                index = 4;
                                break;
                            default:
                                return "";
                        }
                    }
                    break;
                case Enm_Wifi_Frequency.High_Frequency:
                    {
                        switch (bandwidth)
                        {
                            case Enm_Wifi_BandWidth.BandWidth_20M:
                                index = 5;
                                break;
                            case Enm_Wifi_BandWidth.BandWidth_40MPlus:
                                index = 6;
                                break;
                            case Enm_Wifi_BandWidth.BandWidth_40MMinus:
                                index = 7;
                                break;
                            case Enm_Wifi_BandWidth.BandWidth_80M:
                                index = 8;
                                break;
                            default:
                                return "";
                        }
                        break;
                    }
                default:
                    return "";
            }

            SQLiteCommand cmd = new SQLiteCommand();
            cmd.Connection = cn;

            // The int is concatenated into the SQL text, so only its digits and any minus sign
            // appear there.
            cmd.CommandText = "select * from CountryChannel where Id = " + Enm_CountryCode;

            var reader = cmd.ExecuteReader();

            string result = "";

            while (reader.Read())
            {
                result = reader.GetString(index);
            }

            reader.Close();

            return result;
        }

        private static class SingletonHolder
        {
            /// <summary>
            /// The CLR runs a type's static initializer at most once, even under concurrent first
            /// access, so exactly one instance is built.
            /// </summary>
            public static CountryChannelsDatabaseSingleton sInstance = new CountryChannelsDatabaseSingleton();
        }
    }
}
