/*
 * Runs a DbLinq data context over a MySQL MAC-dispatch schema, and a process-wide singleton that
 * logs a user in, hands out MAC addresses from per-location server ranges and records each
 * operation. Init reads connection settings, and most operations then call Connect, which checks
 * the timestamp column, builds the context once and starts the heartbeat that refreshes the
 * logged-in user's timestamp. ValidateUserInfo must succeed before the MAC operations, because
 * they read curLogonUserInfo, which only it sets. AquireMACExecute refills the available-MAC table
 * from server ranges when it is empty, then takes the lowest MAC of the first range that has one.
 * "Used" records that fail to submit are appended to a local text file and replayed after a later
 * successful submit, and DeInit marks the user offline and closes the heartbeat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DbLinq.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Windows;
using System.Text;
using System.IO;
using MySql.Data;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
namespace iDetector
{
    #region 数据库Scheme
    /// <summary>
    /// DbLinq data context for the schema, with one GetTable property per table; all tables share
    /// this context's change tracking, so one SubmitChanges call writes every pending insert,
    /// delete and update across them.
    /// </summary>
    public class MaCDispatchSchema : DataContext
    {
        public MaCDispatchSchema(string connectionString) :
            base(connectionString)
        {
        }

        public MaCDispatchSchema(string connection, MappingSource mappingSource) :
            base(connection, mappingSource)
        {
        }

        public MaCDispatchSchema(IDbConnection connection, MappingSource mappingSource) :
            base(connection, mappingSource)
        {
        }

        public Table<TBAvailableMaC> TBAvailableMaC
        {
            get
            {
                return GetTable<TBAvailableMaC>();
            }
        }

        public Table<TBLocationMap> TBLocationMap
        {
            get
            {
                return GetTable<TBLocationMap>();
            }
        }

        public Table<TBOperatorRecord> TBOperatorRecord
        {
            get
            {
                return GetTable<TBOperatorRecord>();
            }
        }

        public Table<TBPowerUser> TBPowerUser
        {
            get
            {
                return GetTable<TBPowerUser>();
            }
        }

        public Table<TBServerInfo> TBServerInfo
        {
            get
            {
                return GetTable<TBServerInfo>();
            }
        }

        public Table<TBUserInfo> TBUserInfo
        {
            get
            {
                return GetTable<TBUserInfo>();
            }
        }
        /// <summary>
        /// The constructor Connect uses: it takes an already built MySqlConnection and selects the
        /// MySQL dialect explicitly.
        /// </summary>
        public MaCDispatchSchema(IDbConnection connection) : base(connection, new DbLinq.MySql.MySqlVendor())
        {
        }
        public MaCDispatchSchema(IDbConnection connection, DbLinq.Vendor.IVendor sqlDialect) : base(connection, sqlDialect)
        {
        }
        public MaCDispatchSchema(IDbConnection connection, MappingSource mappingSource, DbLinq.Vendor.IVendor sqlDialect) : base(connection, mappingSource, sqlDialect)
        {
        }
    }
 
    #endregion
    /// <summary>
    /// MAC发配单例类
    /// </summary>
    public sealed class CMACDispatchDatabaseSingleton
    {
        /// <summary>
        /// 每次产生的MAC数量
        /// </summary>
        private const int GenernateMACCountPer = 100;
        /// <summary>
        /// 最少可用MAC数量
        /// </summary>
        private const int AvailableMacMinCount = 1;
        /// <summary>
        /// 设备平台临时保存异常记录文件名
        /// </summary>
        private const string fileName = "MysqlAbnormalData.txt";
        /// <summary>
        /// Filled by Init. Connect and the column check build their connection strings from its
        /// database fields, and ValidateUserInfo compares the entered user name and password
        /// against it.
        /// </summary>
        private DataBaseInfo DBInfo;//库信息
        /// <summary>
        /// Created by Connect and kept for the life of the process; pending changes left by one
        /// method are flushed by the next SubmitChanges call made anywhere in the class.
        /// </summary>
        private MaCDispatchSchema DBMacDispatch;
        /// <summary>
        /// Set only by ValidateUserInfo. The heartbeat, SetUserOnline and the MAC methods read it,
        /// and all but the heartbeat dereference it without a null check, so a successful login
        /// must come first.
        /// </summary>
        private TBUserInfo curLogonUserInfo;//当前登录的用户信息
        /// <summary>
        /// Becomes true only after Connect sees the database exist; it short-circuits later Connect
        /// calls, and DeInit uses it to decide whether to mark the user offline.
        /// </summary>
        private bool bConnectionStatus;//连接状态
        /// <summary>
        /// Heartbeat timer: built in the constructor, started by the first successful Connect and
        /// closed by DeInit.
        /// </summary>
        private UITimer UpdateTimestamp;
        /// <summary>
        /// Passed to the timer as the heartbeat interval.
        /// </summary>
        private readonly int HeartbeatInterval = 30000;
        /// <summary>
        /// In seconds; a login from a different PC can take over an online account only once its
        /// stored timestamp is older than this.
        /// </summary>
        private readonly int HeartbeatTimeoutSecond = 120;

        private CMACDispatchDatabaseSingleton()
        {
            // Only built here; it does not run until Connect starts it.
            UpdateTimestamp = new UITimer(HeartbeatInterval, UpdateTimestamp2DB);
        }

        private void UpdateTimestamp2DB()
        {
            // Connect starts the timer, and ValidateUserInfo calls Connect before it sets the
            // user, so early ticks land here and do nothing.
            if (curLogonUserInfo == null)//心跳在登录前已启动
            {
                return;
            }
            // Local-time ticks stored as a long; IslongtimeNoOp compares against this same unit.
            curLogonUserInfo.Timestamp = System.DateTime.Now.Ticks;
            try
            {
                // Flushes every pending change on the shared context, not only this timestamp.
                DBMacDispatch.SubmitChanges();
            }
            catch (Exception)
            {
                // The change stays pending; the next heartbeat or submit writes it.
            }
        }
        
        private bool IslongtimeNoOp(long lasttimestamp)
        {
            // Both values are ticks; their difference is turned into seconds and truncated.
            // Example: a timestamp written 150 s ago gives 150 > 120, so true; a missing timestamp
            // passed as 0 gives a huge difference, so also true.
            return (long)(new TimeSpan(System.DateTime.Now.Ticks)).Subtract(new TimeSpan(lasttimestamp)).TotalSeconds > HeartbeatTimeoutSecond;
        } 

        /// <summary>
        /// 单例类
        /// </summary>
        public static CMACDispatchDatabaseSingleton Instance
        {

            get
            {
                // The nested class's static field is built on the first access, once, by the
                // runtime's type initialization.
                return CNestedSingleton.instance;
            }
        }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="userPassword">用户密码</param>
        public void Init(string userName, string userPassword)
        {
            // These are the application login credentials that ValidateUserInfo checks against
            // tb_user_info, not the database account.
            DBInfo.UserName = userName;
            DBInfo.UserPassWord = userPassword;
            // The ini file sits in the application's current path; the database name is fixed in
            // code rather than read from it.
            string iniFile = Utility.GetCurrentPath() + "\\MySQL.ini";
            DBInfo.DataBaseName = "macdispatch_schema";
            // Each setting falls back to its given default when the [Mysql] section or key is
            // missing.
            DBInfo.Server = IniParser.GetPrivateProfileString("Mysql", "Server", "localhost", iniFile);
            DBInfo.Port = IniParser.GetPrivateProfileInt("Mysql", "Port", 3306, iniFile);
            DBInfo.DataBaseUserName = IniParser.GetPrivateProfileString("Mysql", "DBUserName", "root", iniFile);
            DBInfo.DataBaseUserPassword = IniParser.GetPrivateProfileString("Mysql", "DBUserPassword", "123456", iniFile);
            // Only the server and port are logged; the credentials are not.
            Log.Instance().Write(string.Format("Aquire MAC-Server:{0},Port:{1}", DBInfo.Server,DBInfo.Port));
        }
        /// <summary>
        /// 去初始化
        /// </summary>
        public void DeInit()
        {
            //存在连接，说明用户已经登录
            if (bConnectionStatus)
            {
                // SetUserOnline reuses the open connection. If no login happened, the null user
                // raises inside its try and comes back as a submit error code.
                SetUserOnline(0);//离线
            }
            bConnectionStatus = false;

            // Stops the heartbeat, so no further timestamps are written after logout.
            UpdateTimestamp.Close();
        }
        /// <summary>
        /// 检查是否包含Timestamp列，不包含则创建列．
        /// </summary>
        /// <returns></returns>
        private bool CheckTimestampColumnInUserInfoTable()
        {
            //检查文件是否存在
            string ExistTimestampFile = Utility.GetCurrentPath() + "/ExistTimestamp.tb";
            //存在直接返回
            if (Utility.IsFileExisted(ExistTimestampFile))
            {
                // The marker file short-circuits the check, so once the column is known to exist
                // no query runs; deleting the file forces a new check.
                return true;
            }
            //不存在则创建，MySQL上增加Timestamp列,然后生成文件存在Timestamp的文件

            try
            {
                // A separate plain ADO.NET connection with its own connection string. The data
                // adapter's Fill opens and closes it on its own.
                MySql.Data.MySqlClient.MySqlConnection mycon = new MySql.Data.MySqlClient.MySqlConnection(String.Format("DataSource={0};Port={1};Database={2};UserId={3}; Password={4};SslMode=none", DBInfo.Server, DBInfo.Port, DBInfo.DataBaseName, DBInfo.DataBaseUserName, DBInfo.DataBaseUserPassword));
                //绑定的命令sql语句
                string SQL = "SELECT * FROM tb_user_info";
                //实现数据适配器的功能
                MySql.Data.MySqlClient.MySqlDataAdapter mySQLDataAdapter = new MySql.Data.MySqlClient.MySqlDataAdapter(SQL, mycon);
                //创建dataset对象，用来保存从数据库中检索出来的数据
                System.Data.DataSet dataSet = new System.Data.DataSet();
                //执行sql语句，检索数据同时为命令对象提供数据
                mySQLDataAdapter.Fill(dataSet);

                //检查字段，不存在则创建
                bool bContains=false;
                // Fill loads the rows of tb_user_info, but only the column set of Tables[0] is
                // used here.
                foreach (System.Data.DataColumn colum in dataSet.Tables[0].Columns)
                {
                    // String.Equals is ordinal and case-sensitive, so it matches exactly the
                    // lowercase name that the ALTER below creates.
                    if (colum.ColumnName.Equals("timestamp"))
                    {
                        bContains = true;
                        if (Utility.IsFileExisted(ExistTimestampFile)==false)
                        {
                            // File.Create returns an open stream; closing it at once releases the
                            // handle so the file works purely as a marker.
                            File.Create(ExistTimestampFile).Close();
                        }
                        break;
                    }
                }

                if (false == bContains)
                {
                    // Unlike Fill, ExecuteNonQuery needs the connection opened by hand.
                    mycon.Open();
                    // The new column is nullable, so existing rows get NULL; this is why the login
                    // code reads Timestamp with ?? 0.
                    MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand("ALTER TABLE tb_user_info ADD timestamp bigint(20) null", mycon);
                    cmd.ExecuteNonQuery();
                    File.Create(ExistTimestampFile).Close();
                    mycon.Close();

                    if (false ==Utility.IsFileExisted(ExistTimestampFile))
                    {
                        File.Create(ExistTimestampFile).Close();
                    }
                }

            }
            catch (Exception e)
            {
                Log.Instance().Write(e.Message);
                // Any failure here (unreachable server, missing table, no ALTER rights) is logged
                // and becomes false, which Connect turns into
                // MacDispatchDBTimestampLossColumnError.
                return false;
            }
            return true;
        }
        /// <summary>
        /// 连接库
        /// </summary>
        /// <returns>错误码</returns>
        private int Connect()
        {
            //判断是否存在连接
            if (bConnectionStatus)
            {
                // Once connected, the same context and connection are reused by every later call.
                return (int)ErrorCode.NoError;
            }
            // Ensures tb_user_info has the timestamp column before the context is built.
            if (!CheckTimestampColumnInUserInfoTable())
            {
                return (int)ErrorCode.MacDispatchDBTimestampLossColumnError;
            }
            //连接库
            bConnectionStatus = false;//更改状态
            // Connect Timeout=3 caps the wait on an unreachable server at about three seconds.
            string strConnection = string.Format("server={0};port={1} ;user id={2}; password={3}; database={4};sslMode=none;Connect Timeout=3", DBInfo.Server, DBInfo.Port, DBInfo.DataBaseUserName, DBInfo.DataBaseUserPassword, DBInfo.DataBaseName);
            MySql.Data.MySqlClient.MySqlConnection connection = new MySql.Data.MySqlClient.MySqlConnection(strConnection);
            DBMacDispatch = new MaCDispatchSchema(connection);
            // DatabaseExists is the only connectivity probe. On false the status stays false, so
            // the next call repeats the whole setup.
            if (!DBMacDispatch.DatabaseExists())
            {
                Log.Instance().Write("Database connection information error or DBML Inconformity");
                // Repeats the connection details without the password.
                Log.Instance().Write("Connection information:server={0};port={1} ;user id={2}; database={3};Connect Timeout=3", DBInfo.Server, DBInfo.Port, DBInfo.DataBaseUserName, DBInfo.DataBaseName);
                return (int)ErrorCode.MacDispatchfDatabaseConnectionError;
            }
            bConnectionStatus = true;
            // The heartbeat starts on the first successful connect, which may happen before login.
            UpdateTimestamp.Start();
            return (int)ErrorCode.NoError;
        }

        /// <summary>
        /// 写正在写入MAC到工作日志中
        /// </summary>
        /// <param name="MAC">MAC地址</param>
        /// <returns>错误码</returns>
        public int SetWritingMAC2Table(long MAC)
        {
            // Records that a MAC is being written, with the in-process state. A failed submit
            // returns MacDispatchSubmitChangesError and, unlike SetWritedMAC2Table, writes nothing
            // to the local file.
            int isError = 0;
            //连接数据库
            isError = Connect();
            if (isError != (int)ErrorCode.NoError)
            {
                return isError;
            }

            //写表
            TBOperatorRecord tb = new TBOperatorRecord();
            tb.FkNUserID = curLogonUserInfo.PKNUserID;
            tb.FkNmaCID = MAC;
            tb.DTopTime = System.DateTime.Now;
            tb.NoPType = (sbyte)Enum_MACState.enum_state_inProcess;
            DBMacDispatch.TBOperatorRecord.InsertOnSubmit(tb);

            try
            {
                DBMacDispatch.SubmitChanges();
            }
            catch (Exception)
            {
                Log.Instance().Write("SubmitChanges OperatorRecordTable failed");
                isError = (int)ErrorCode.MacDispatchSubmitChangesError;
            }
            return isError;
        }

        /// <summary>
        /// 写已经写入MAC到工作日志中
        /// </summary>
        /// <param name="MAC">MAC地址</param>
        /// <returns>错误码</returns>
        public int SetWritedMAC2Table(long MAC)
        {
            // The record is built before Connect, so the logged-in user must already be set even
            // if the connection then fails.
            TBOperatorRecord tb = new TBOperatorRecord();
            tb.FkNUserID = curLogonUserInfo.PKNUserID;
            tb.FkNmaCID = MAC;
            tb.NoPType = (sbyte)Enum_MACState.enum_state_used;
            tb.DTopTime = System.DateTime.Now;

            // If Connect fails, the record is neither submitted nor saved to the file, and the
            // Connect error is returned.
            int isError = Connect();
            if (isError == (int)ErrorCode.NoError)
            {
                DBMacDispatch.TBOperatorRecord.InsertOnSubmit(tb);
                try
                {
                    DBMacDispatch.SubmitChanges();
                    // After a successful submit, any "used" records saved earlier are replayed;
                    // its result code is not checked.
                    SubmitExceptionRecord();
                }
                catch (Exception)
                {
                    Log.Instance().Write("SubmitChanges OperatorRecordTable failed");
                    // The record is marked for deletion in the context and then appended to the
                    // local file, where SubmitExceptionRecord picks it up later.
                    DBMacDispatch.TBOperatorRecord.DeleteOnSubmit(tb);
                    SetExceptionRecord(ref tb);
                }
            }
            // Returns Connect's code even when the submit failed, since that failure is handled
            // through the file.
            return isError;
        }
        /// <summary>
        /// 将临时文件中的数据提交到数据库
        /// </summary>
        /// <returns></returns>
        public int SubmitExceptionRecord()
        {
            // fileName is relative, so it resolves against the process working directory, unlike
            // MySQL.ini, which uses Utility.GetCurrentPath.
            if (!File.Exists(fileName))
            {
                return (int)ErrorCode.NoError;
            }
            bool isValid = true;//有效
            List<TBOperatorRecord> Lists = new List<TBOperatorRecord>();
            TBOperatorRecord tmp = new TBOperatorRecord();
            // Encoding.Default matches the writer in SetExceptionRecord.
            StreamReader reader = new StreamReader(fileName, Encoding.Default);
            string str;
            string strSub = "";
            // i counts lines read; each record is a group of five lines (four key=value lines and
            // a blank one).
            int i = 0, index = 0;
            //读临时文件
            while ((str = reader.ReadLine()) != null)
            {
                // i % 5 picks the field. Example: the eighth line has i = 7, and 7 % 5 = 2, so it
                // is read as NoPType; index 4 is the blank line and falls to default.
                index = i % 5;
                switch (index)
                {
                    case 0:
                        strSub = "FkNUserID=";
                        byte id;
                        // Substring from the prefix length assumes the prefix starts the line.
                        // Example: "FkNmaCID=123456" gives Substring(9) = "123456".
                        if (str.Contains(strSub))
                        {
                            // The user id is parsed as a byte, so only values 0 to 255 are
                            // accepted.
                            if (byte.TryParse(str.Substring(strSub.Length), out id))
                            {
                                tmp.FkNUserID = id;
                            }
                            else
                            {
                                isValid = false;
                            }
                        }
                        else
                        {
                            isValid = false;
                        }
                        break;
                    case 1:
                        strSub = "FkNmaCID=";
                        long mac;
                        if (str.Contains(strSub))
                        {
                            if (long.TryParse(str.Substring(strSub.Length), out mac))
                            {
                                tmp.FkNmaCID = mac;
                            }
                            else
                            {
                                isValid = false;
                            }
                        }
                        else
                        {
                            isValid = false;
                        }
                        break;
                    case 2:
                        strSub = "NoPType=";
                        sbyte ptype;
                        if (str.Contains(strSub))
                        {
                            if (sbyte.TryParse(str.Substring(strSub.Length), out ptype))
                            {
                                tmp.NoPType = ptype;
                            }
                            else
                            {
                                isValid = false;
                            }
                        }
                        else
                        {
                            isValid = false;
                        }
                        break;
                    case 3:
                        strSub = "DTopTime=";
                        DateTime dtime;
                        if (str.Contains(strSub))
                        {
                            // DateTime.TryParse uses the current culture, the same culture
                            // WriteLine used to format the value.
                            if (DateTime.TryParse(str.Substring(strSub.Length), out dtime))
                            {
                                tmp.DTopTime = dtime;
                            }
                            else
                            {
                                isValid = false;
                            }
                        }
                        else
                        {
                            isValid = false;
                        }
                        break;
                    default:
                        break;
                }
                // Each group is checked once its fourth field is read: a zero MAC or user id, or
                // any type other than enum_state_used, marks it invalid. isValid is never reset,
                // so one bad group fails the whole file.
                if (3 == index)
                {
                    //判断是否读取正确
                    if (tmp.FkNmaCID == 0 || tmp.FkNUserID == 0 || tmp.NoPType != (sbyte)Enum_MACState.enum_state_used)
                    {
                        isValid = false;
                    }
                    if (!isValid)
                    {
                        //log record
                        Log.Instance().Write("MACDispatcher:Get {0} failed,FkNUserID={1},FkNmaCID={2},NoPType={3},DTopTime={4}", fileName, tmp.FkNUserID, tmp.FkNmaCID, tmp.NoPType, tmp.DTopTime);
                        reader.Close();
                        // Returns before anything is submitted and leaves the file as it is, so
                        // later calls read the same lines again.
                        return (int)ErrorCode.MacDispatchfSubmitExceptionRecordError;
                    }
                    else
                    {
                        // A fresh object for each group keeps every list entry distinct.
                        Lists.Add(tmp);
                        //创建新的节点存储下一条数据
                        tmp = new TBOperatorRecord();
                    }
                }
                ++i;
            }//while
            reader.Close();
            // A trailing group with fewer than four lines is never validated or added, so its
            // fields are dropped.
            if (Lists.Count != 0)
            {
                // All replayed records go out in one SubmitChanges, together with any other
                // pending changes on the context.
                DBMacDispatch.TBOperatorRecord.InsertAllOnSubmit(Lists);
                try
                {
                    DBMacDispatch.SubmitChanges();
                    reader.Close();
                    //清空文件
                    FileStream fileStream = new FileStream(fileName, FileMode.Truncate, FileAccess.ReadWrite);
                    fileStream.Close();
                }
                catch (Exception)
                {
                    reader.Close();
                    // On failure the file is not touched, so the same records are read again next
                    // time.
                    Lists.ForEach(DBMacDispatch.TBOperatorRecord.DeleteOnSubmit);
                    Log.Instance().Write("SubmitChanges OperatorRecordTable failed");
                }
            }
            // The result is NoError even when the bulk submit failed; only the log shows that
            // case.
            return (int)ErrorCode.NoError;
        }
        /// <summary>
        /// 写数据到临时数据库
        /// </summary>
        /// <param name="tb"></param>
        public void SetExceptionRecord(ref TBOperatorRecord tb)
        {
            // Appends (second argument true) five lines per record, in the exact key=value layout
            // that SubmitExceptionRecord parses back.
            StreamWriter writer = new StreamWriter(fileName, true, Encoding.Default);
            writer.WriteLine("FkNUserID={0}", tb.FkNUserID);
            writer.WriteLine("FkNmaCID={0}", tb.FkNmaCID);
            writer.WriteLine("NoPType={0}", tb.NoPType);
            // The time is formatted with the current culture.
            writer.WriteLine("DTopTime={0}", tb.DTopTime);
            writer.WriteLine();
            writer.Close();
        }
        /// <summary>
        /// 验证当前操作用户的用户名及密码和网卡是否与服务器一致
        /// </summary>
        /// <returns>错误码</returns>
        public int ValidateUserInfo()
        {
            int isError = Connect();
            if (isError != (int)ErrorCode.NoError)
            {
                return isError;
            }

            Table<TBUserInfo> tbUserInfoTable = DBMacDispatch.TBUserInfo;
            // Filters by user name only; the password is compared in memory after the row is
            // fetched.
            var items = from tbUserInfo in tbUserInfoTable where tbUserInfo.SUserName == DBInfo.UserName select tbUserInfo;
            int nNum = items.Count();
            // Exactly one row is the login case. Zero rows gives MacDispatchUserLoginNameError;
            // more than one gives MacDispatchDBManagementError.
            if (1 == nNum)//每名用户的名称是唯一的，故0<name<2
            {
                //取出MAC地址
                byte[] PC_MAC = new byte[6];
                try
                {
                    //成功
                    NetworkInterface[] ni = NetworkInterface.GetAllNetworkInterfaces();
                    // Takes the first non-loopback interface with a six-byte address, in the order
                    // GetAllNetworkInterfaces returns them. If none matches, PC_MAC stays six zero
                    // bytes and MAC below becomes 0.
                    foreach (var element in ni.Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetPhysicalAddress().GetAddressBytes().Length == 6))//获取主机多个物理地址
                    {
                        PC_MAC = element.GetPhysicalAddress().GetAddressBytes();
                        break;
                    }
                }
                catch (Exception)
                {
                    Log.Instance().Write("Get PC MAC Address Error");
                    return (int)ErrorCode.MacDispatchfGetPCMACError;
                }
                byte[] temp = new byte[8];
                //转换数据格式
                for (int i = 0; i < PC_MAC.Length; i++)
                {
                    // The six bytes fill temp[2..7]. Example: 01-02-03-04-05-06 gives temp
                    // {0,0,1,2,3,4,5,6}, which BitConverter on a little-endian host reads as
                    // 0x0605040302010000. The stored LCurPcmac uses this same encoding.
                    temp[i + 2] = PC_MAC[i];
                }
                long MAC = BitConverter.ToInt64(temp, 0);

                TBUserInfo tb = new TBUserInfo();
                try
                {
                    // First runs the query a second time; it can fail here even though Count
                    // returned 1.
                    tb = items.First();
                }
                catch (Exception e)
                {
                    Log.Instance().Write("Get UserInfoTable failed,{0}", e);
                    return (int)ErrorCode.MacDispatchUserMACCombinationError;
                }

                // Plain equality between the stored password column and the entered password.
                if (tb.SpWD == DBInfo.UserPassWord)//密码正确
                {
                    // Account not online: this PC claims it by storing its MAC, setting the online
                    // flag and writing a first heartbeat.
                    if (tb.NisOnLine == 0)//对方处于非登陆状态，记录当前工作电脑的MAC地址到user表
                    {
                        curLogonUserInfo = tb;//暂存数据库操作对象--操作者
                        tb.LCurPcmac = MAC;
                        tb.NisOnLine = 1;

                        Log.Instance().Write("[{0}] log on in PC:{1:x4}", tb.SUserName, tb.LCurPcmac);
                        try
                        {
                            DBMacDispatch.SubmitChanges();
                            // Runs only after the online flag was submitted; it catches its own
                            // errors.
                            UpdateTimestamp2DB();
                        }
                        catch (Exception)
                        {
                            Log.Instance().Write("SubmitChanges UserInfoTable failed");
                            isError = (int)ErrorCode.MacDispatchSubmitChangesError;
                        }
                    }
                    else
                    {
                        // Same PC while already online (for example, the app restarted here): the
                        // user is taken over with no change besides a fresh timestamp.
                        if (MAC == tb.LCurPcmac)
                        {
                            //状态已经是在线状态了，什么都不做
                            curLogonUserInfo = tb;//暂存数据库操作对象--操作者
                            UpdateTimestamp2DB();
                        }
                        else
                        {
                            // Different PC: allowed only if the last heartbeat is older than 120
                            // s. A NULL timestamp counts as 0 and is always stale. The takeover
                            // rewrites LCurPcmac and leaves NisOnLine at 1.
                            if (IslongtimeNoOp(tb.Timestamp??0))
                            {
                                curLogonUserInfo = tb;//暂存数据库操作对象--操作者
                                tb.LCurPcmac = MAC;
                                UpdateTimestamp2DB();
                                Log.Instance().Write("The current account is logon in other PC, last operation time:{0}",new DateTime(tb.Timestamp??0).ToString());
                            }
                            else
                            {
                                Log.Instance().Write("The current account is online, please exit ");
                                isError = (int)ErrorCode.MacDispatchUserMACRepeatOnlineError;
                            }

                        }
                    }
                }
                else//用户名与密码组合错误
                {
                    Log.Instance().Write("Account does not match password");
                    isError = (int)ErrorCode.MacDispatchUserMACCombinationError;
                }
            }
            else if (1 > nNum)
            {
                Log.Instance().Write("Account does not exist");
                isError = (int)ErrorCode.MacDispatchUserLoginNameError;
            }
            else
            {
                Log.Instance().Write("Database management exception");
                isError = (int)ErrorCode.MacDispatchDBManagementError;
            }
            return isError;
        }

        /// <summary>
        /// 获取公共部分MAC地址
        /// </summary>
        /// <param name="parts">公共部分</param>
        /// <returns></returns>
        public int GetPublicPartMACAddress(out List<string> parts)
        {
            //MAC地址校验逻辑，公共部分固定为6个字符，需要检测是否需要补0,由于兼容性问题，所以进行相关判定
            parts = new List<string>();
            int isError = Connect();
            if (isError != (int)ErrorCode.NoError)
            {
                return isError;
            }

            try
            {
                // Uses the logged-in user's location to pick the servers whose ranges count as
                // public parts.
                int parentKey= this.curLogonUserInfo.FkNLocationKey;
                List<long> serverIDs = DBMacDispatch.TBServerInfo.Where(tbServerInfo => tbServerInfo.FkNLocationKey == parentKey).Select(tbServerInfo => tbServerInfo.NmaCMIn).ToList();
                for (int index = 0; index < serverIDs.Count; ++index)
                {
                    //文件MAC拆封，取公共部分
                    string MAC = Convert.ToString(serverIDs[index], 16).PadLeft(12, '0');
                    parts.Add(MAC.Substring(0, 6).ToUpper());                    
                }

            }
            catch (Exception e)
            {
                // Any query failure here is reported with the submit-changes error code.
                isError = (int)ErrorCode.MacDispatchSubmitChangesError;
                Log.Instance().Write("GetPublicPartMACAddress failed: " + e.Message);//连接数据库出现异常
            }

            return isError;
        }
        /// <summary>
        /// 从服务器分配一批MAC到可用MAC表
        /// </summary>
        /// <returns></returns>
        public int ApllyAvailableMACFromServer()
        {
            int isError = Connect();
            if (isError != (int)ErrorCode.NoError)
            {
                return isError;
            }
            //从可用MAC表查询数量
            int Counter = 0;
            int curLocationID = curLogonUserInfo.FkNLocationKey;
            List<int> ServerIDs ;
            try
            {
                // Runs one count query per server of the user's location and adds them into
                // Counter.
                ServerIDs = DBMacDispatch.TBServerInfo.Where(tb => tb.FkNLocationKey == curLocationID).OrderBy(tb => tb.NmaCMIn).Select(tb => tb.PKSServerID).ToList();
                foreach (var serverid in ServerIDs)
                {
                    Counter += DBMacDispatch.TBAvailableMaC.Where(tbAvailableMaC => tbAvailableMaC.FkSServerID == serverid).Count();

                }

            }
            catch (Exception e)
            {
                Log.Instance().Write("Select Available MaC Error:{0}", e.Message);
                return (int)ErrorCode.MacDispatchSelectAvailableMacError;
            }
            // With the minimum at 1, a refill happens only when the location has no available MAC
            // at all.
            if (Counter < AvailableMacMinCount)
            {
                //分配重新从MaC服务器里面选取一批MAC到可用表
                List<TBAvailableMaC> availableList = new List<TBAvailableMaC>();
                //从服务器动态分配当前用户名关联客户端
                int iRealGenerated = GenerateAvailableMac(ref availableList);

                //插入到可用MAC表
                isError = InsertAvailableMAC(ref availableList);
                if (isError == (int)ErrorCode.NoError)
                {
                    // Generated MACs count only when the insert succeeded. If the ranges are
                    // exhausted, zero are generated and the result below becomes
                    // MacDispatchAvailableMacIsNULL.
                    Counter += iRealGenerated;
                }
            }
            // Success means at least one MAC was already available or was just added.
            return Counter == 0 ? (int)ErrorCode.MacDispatchAvailableMacIsNULL : (int)ErrorCode.NoError;
        }
        /// <summary>
        /// 设置用户的连接数
        /// </summary>
        /// <returns></returns>
        private int SetUserOnline(sbyte state)
        {
            int isError = Connect();
            if (isError != (int)ErrorCode.NoError)
            {
                return isError;
            }
            try
            {
                TBUserInfo user = curLogonUserInfo;
                if (0 == state)
                {
                    user.NisOnLine = 0;//离线                
                    Log.Instance().Write("[{0}] log out in PC:{1:x4}",user.SUserName, user.LCurPcmac);
                }
                else
                {
                    // A nonzero state is added to the flag; the code shown only ever passes 0.
                    user.NisOnLine += state;//在线
                }
                //保存更改
                DBMacDispatch.SubmitChanges();
            }
            catch (Exception)
            {
                isError = (int)ErrorCode.MacDispatchSubmitChangesError;
                Log.Instance().Write("SubmitChanges OperationRecordTable failed ");
            }
            return isError;
        }
        /// <summary>
        /// 获取有效的MAC地址，并写数据库
        /// </summary>
        /// <param name="MAC">返回MAC地址</param>
        /// <returns>错误码</returns>
        public int AquireMACExecute(ref long MAC)
        {

            //创建或打开连接
            int isError = Connect();
            if (isError != (int)ErrorCode.NoError)
            {
                return isError;
            }

            //从服务器动态分配当前用户名关联客户端
            isError = ApllyAvailableMACFromServer();
            if (isError != (int)ErrorCode.NoError)
            {
                return isError;
            }

            TBAvailableMaC tbAvailable = null;
            int curLocationID = curLogonUserInfo.FkNLocationKey;
            // Servers come in ascending NmaCMIn order, so lower ranges are drained first.
            List<TBServerInfo> serverInfos = DBMacDispatch.TBServerInfo.Where(tb => tb.FkNLocationKey == curLocationID).OrderBy(tb=>tb.NmaCMIn).ToList();
            int Counter;
            foreach (var item in serverInfos)
            {
                Counter = DBMacDispatch.TBAvailableMaC.Where(tb => item.PKSServerID == tb.FkSServerID).Count();
                if (Counter > 0)
                {
                    // The lowest available MAC on the first server that still has any.
                    tbAvailable = DBMacDispatch.TBAvailableMaC.Where(tb=>tb.FkSServerID == item.PKSServerID).OrderBy(tb=>tb.PKNmaCID).First();
                    break;
                }
            }
            if (tbAvailable == null)
            {
                return (int)ErrorCode.MacDispatchAvailableMacIsNULL;
            }
            //从可用表删除条目
            try
            {

                // DeleteOnSubmit only marks the row; the delete runs together with the record
                // insert in the SubmitChanges below.
                DBMacDispatch.TBAvailableMaC.DeleteOnSubmit(tbAvailable);

            }
            catch (Exception e)
            {
                Log.Instance().Write("SubmitChanges availableMACTable failed.err:{0}", e.Message);
                isError = (int)ErrorCode.MacDispatchSubmitChangesError;
            }
            //向数据库写工作记录
            TBOperatorRecord tbRecord = new TBOperatorRecord();
            tbRecord.FkNUserID = curLogonUserInfo.PKNUserID;
            tbRecord.FkNmaCID = tbAvailable.PKNmaCID;
            // The record type is OperationType.OP_USEMAC.
            tbRecord.NoPType = (sbyte)OperationType.OP_USEMAC;
            tbRecord.DTopTime = System.DateTime.Now;

            DBMacDispatch.TBOperatorRecord.InsertOnSubmit(tbRecord);
            try
            {
                DBMacDispatch.SubmitChanges();
            }
            catch (Exception)
            {
                isError = (int)ErrorCode.MacDispatchSubmitChangesError;
                Log.Instance().Write("SubmitChanges UserInfoTable failed");
            }
            //返回有效MAC地址
            MAC = tbAvailable.PKNmaCID;
            Log.Instance().Write("Aquire MAC:{0}", MAC);

            return isError;
        }

        /// <summary>
        /// 写数据到可用MAC表
        /// </summary>
        /// <param name="availableMACList"></param>
        private int InsertAvailableMAC(ref List<TBAvailableMaC> availableMACList)
        {
            int Counter = 0;
            // The inserts are only queued here; they go out with the server updates in the single
            // SubmitChanges below.
            DBMacDispatch.TBAvailableMaC.InsertAllOnSubmit(availableMACList);

            // Each server that received MACs in this batch needs its dispatch pointer advanced.
            List<int> serverIDs = availableMACList.Select(a => a.FkSServerID).Distinct().ToList();

            //更新服务器表的ServerNO项
            try
            {
                foreach (var serverID in serverIDs)
                {
                    var items = from x in availableMACList where x.FkSServerID == serverID select x.PKNmaCID;
                    List<long> freqs = items.ToList();
                    freqs.Sort();
                    var item = (from tb in DBMacDispatch.TBServerInfo where tb.PKSServerID == serverID select tb).First();
                    // Moves the pointer one past the highest MAC handed out. Example: 1000..1099
                    // generated for a server sets NmaCDispatching to 1100, where the next batch
                    // starts.
                    item.NmaCDispatching = freqs.Last() + 1;
                }
                // With an empty list no server changes, but this call still flushes any other
                // pending changes.
                DBMacDispatch.SubmitChanges();
            }
            catch (Exception e)
            {
                Log.Instance().Write("InsertAvailableMAC SubmitChanges availableMACTable failed:{0}", e.Message);
                Counter = (int)ErrorCode.MacDispatchSubmitChangesError;
            }
            // Counter holds the error code: 0 on success or MacDispatchSubmitChangesError.
            return Counter;
        }
        /// <summary>
        /// 按顺序产生一批MAC地址
        /// </summary>
        /// <param name="dispatchedMAC">返回分发成功MAC批量</param>
        /// <param name="genernatedMACNumPer">拟定产生的数量</param>
        /// <returns>实际产生MAC数量</returns>
        private int GenerateAvailableMac(ref List<TBAvailableMaC> dispatchedMAC, int genernatedMACNumPer = GenernateMACCountPer)
        {
            int genernatedNum = genernatedMACNumPer;
            int parentKey= curLogonUserInfo.FkNLocationKey;
            List<TBServerInfo> serverInfos = (from a in DBMacDispatch.TBServerInfo where a.FkNLocationKey == parentKey orderby a.NmaCMIn select a).ToList();
            TBAvailableMaC tmp;
            foreach (var serverInfo in serverInfos)
            {
                // NmaCMaX is inclusive. Example: max 1199 with dispatching at 1150 leaves 50.
                long remainingCount = (serverInfo.NmaCMaX + 1) - serverInfo.NmaCDispatching;

                if (remainingCount > 0)
                {
                    //分别生成MAC
                    for (int i = 0; i < Math.Min(genernatedNum, remainingCount); i++)
                    {
                        tmp = new TBAvailableMaC();
                        tmp.PKNmaCID = serverInfo.NmaCDispatching + i;
                        tmp.FkSServerID = serverInfo.PKSServerID;
                        dispatchedMAC.Add(tmp);
                    }

                    // A server with nothing left is skipped without reducing the count still
                    // needed.
                    genernatedNum -= (int)Math.Min(genernatedNum, remainingCount);
                    if (genernatedNum==0)
                    {
                        break;
                    }
                }
            }
            // The number actually produced. Example: if all ranges together offer only 30, it
            // returns 30; the list is appended to, not cleared.
            return genernatedMACNumPer - genernatedNum;
        }

        /// <summary>
        /// Holding the instance in a nested class defers building it until Instance is first read.
        /// </summary>
        private class CNestedSingleton
        {
            internal static readonly CMACDispatchDatabaseSingleton instance =
                new CMACDispatchDatabaseSingleton();
        }
    }
}
