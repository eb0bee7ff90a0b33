using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Configuration.Install;
using System.ComponentModel;


namespace CCustomAction
{
    /// <summary>
    /// Installation-level custom actions
    /// should be supplied in this Class
    /// </summary>
    [RunInstaller(true)]
    public class CustomAction : Installer
    {
        private string WorkDir;
        private System.ComponentModel.IContainer components;

        public CustomAction()
        {
            //Initializes a new instance
            //of the CustomActions class
            InitializeComponent();
        }

        /// <summary>
        /// Perform custom actions when your
        /// Setup project executes its Install
        /// </summary>
        /// <param name="savedState">Attributes to save</param>
        public override void Install(IDictionary savedState)
        {
            base.Install(savedState);

            string _WorkDir = Context.Parameters["targetdir"];
            // The last character is dropped, and what remains must still end with a backslash,
            // because every path below appends a relative name directly. An empty or missing
            // targetdir throws here.
            this.WorkDir = _WorkDir.Substring(0, _WorkDir.Length - 1);

            if (IsRootPath(WorkDir))
            {
                throw new InstallException("Cannot install to root directory. Please choose another directory.");
            }

            SetEnvPath();

            DeployUSBDriverFile();
            ExecueShellCmd();//Install USB driver

            DeployInstallFile();
            ExecueShellInstallCmd();//Install Runtime

            ExecuteCmd(SetInstallCmdList());
            GenerateConfigFile();
        }

        /// <summary>
        /// Perform custom actions when your Setup project 
        /// exceutes its Commit operations, which is commits
        /// the results of a successful Installa operation.
        /// is called after the Install method has exceuted.
        /// </summary>
        /// <param name="savedState">Attributes to save</param>
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
        }

        /// <summary>
        /// This method is called when the Committed event occurs.
        /// The OnCommitted method is called after the Committed event occurs.
        /// The Committed event does not occur until all the Commit methods
        /// on all installers in the installer's Installers collection have
        /// been called.
        /// </summary>
        /// <param name="savedState">Attributes to save</param>
        protected override void OnCommitted(IDictionary savedState)
        {
            base.OnCommitted(savedState);
        }

        /// <summary>
        /// Perform custom actions when your Setup project
        /// executes its Rollback ooperations, which undoes
        /// the effects of a previous call to the Install method.
        /// This method is called only when a custom
        /// installation fails and the Commit method
        /// has already been called on at least one installer
        /// in the installer's Installers collection during the
        /// installation process.Rollback is called before the
        /// Install method of the next installer in the collection,
        /// if one exists, is called.
        /// </summary>
        /// <param name="savedState">Attributes to save</param>
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        /// <summary>
        /// Perform custom actionswhen your Setup project
        /// executes its UnInstall operations, which removes
        /// an installation
        /// </summary>
        /// <param name="savedState">Attributes to save</param>
        public override void Uninstall(IDictionary savedState)
        {
            string _WorkDir = Context.Parameters["targetdir"];
            this.WorkDir = _WorkDir.Substring(0, _WorkDir.Length - 1);
            // Logged before the commands below delete the folder that holds Setup.log.
            LogWrite("Uninstall Event occurred.WorkDir:" + WorkDir);
            base.Uninstall(savedState);
            ExecuteCmd(SetUninstallCmdList());
        }

        private void SetEnvPath()
        {
            //set environment path
            string oldEnvPath = System.Environment.GetEnvironmentVariable("Path", System.EnvironmentVariableTarget.Machine);
            string binPath = WorkDir + "bin\\x86";
            string twainPath = "C:\\Windows\\twain_32\\telmeNia Intraorals";

            if (!Directory.Exists(twainPath))
            {
                // This folder must exist before GenerateConfigFile writes the settings file into
                // it, so SetEnvPath has to run before that step.
                Directory.CreateDirectory(twainPath);
            }
            string[] pathList = new string[] { binPath, twainPath };
            string newEnvPath = oldEnvPath;
            foreach (var path in pathList)
            {
                // A folder is skipped if its text already appears anywhere in Path, so repeated
                // installs do not append it again.
                if (!oldEnvPath.Contains(path))
                {
                    newEnvPath = newEnvPath + ";" + path;
                }
            }
            // Written at machine scope, so new processes see the change but ones already running
            // do not.
            System.Environment.SetEnvironmentVariable("Path", newEnvPath, System.EnvironmentVariableTarget.Machine);
        }

        private List<String> SetUninstallCmdList()

        {

            List<String> CmdList = new List<String>();
            string workDir = WorkDir;

            // The driver process is stopped first so its files are not held open when the folders
            // below are deleted.
            CmdList.Add("taskkill /IM FPDChildDriver.exe");//kill FPD process
            CmdList.Add("del \"" + workDir + "\" /q /f /s");//delete folder include files.
            CmdList.Add("rd /s /q \"" + workDir + "\"");//delete folder


            string delTwainFolder = "del \"C:\\Windows\\twain_32\\telmeNia Intraorals\" /q /f /s";//delete files
            CmdList.Add(delTwainFolder);
            string rdTwainFolder = "rd /s /q \"C:\\Windows\\twain_32\\telmeNia Intraorals\"";//delete folder
            CmdList.Add(rdTwainFolder);

            CmdList.Add("exit");
            return CmdList;
        }

        //Generate Config File
        private void GenerateConfigFile()

        {
            // Replaces any existing settings file.
            StreamWriter CmdWriter = new StreamWriter("C:\\Windows\\twain_32\\telmeNia Intraorals\\TwainDSConfig.ini");
            CmdWriter.WriteLine("[System]");
            // The leading semicolon leaves this key commented out in INI syntax.
            CmdWriter.WriteLine(";Cfg_ModalUIValue=0");
            // With WorkDir "D:\App\" this writes "Cfg_DefaultWorkDirPath=D:\App\work_dir".
            CmdWriter.WriteLine("Cfg_DefaultWorkDirPath=" + this.WorkDir + "work_dir");
            CmdWriter.WriteLine("Cfg_PostProcessPath=" + this.WorkDir + "PostProcess");
            CmdWriter.WriteLine("Cfg_BinPath=" + this.WorkDir + "bin\\x86");
            CmdWriter.Close();
        }

        // Generate Command List which will be executed when installing
        private List<String> SetInstallCmdList()

        {
            List<string> CmdList = new List<String>();
            String srcPath = "\"" + this.WorkDir + "bin\\x86\\telmeNia Intraorals\"";
            // /s copies subfolders, /e includes empty ones, /i treats the target as a folder and
            // /y overwrites without asking. The quotes keep the spaces in the folder names intact.
            string copyTwainDll = "xcopy " + srcPath + " \"C:\\Windows\\twain_32\\telmeNia Intraorals\" /s/e/i/y";
            CmdList.Add(copyTwainDll);//copy dso file to "twain_32\telmeNia Intraorals"
            return CmdList;
        }

        // Generate Cmd File executed when installing
        private void DeployInstallFile()
        {
            // Overwrites any earlier batch file. The runtimes install in the order written, 2013
            // then 2019.
            using (StreamWriter CCmdWriter = new StreamWriter(this.WorkDir + "InstallCmd.bat", false))
            {
                string VCInstallCmd2013 = "\"" + this.WorkDir + "env\\2013\\vcredist_x86.exe\" /s /v /qn /norestart REBOOT=Suppress";
                string VCInstallCmd2019 = "\"" + this.WorkDir + "env\\2019\\vcredist_x86.exe\" /s /v /qn /norestart REBOOT=Suppress";
                CCmdWriter.WriteLine(VCInstallCmd2013);//bat file
                CCmdWriter.WriteLine(VCInstallCmd2019);//bat file
            }
        }

        // Generate Cmd File executed when installing
        private void DeployUSBDriverFile()
        {
            using (StreamWriter CCmdWriter = new StreamWriter(this.WorkDir + "InstallUSBDriver.bat", false))//FPD Driver Setup File
            {
                string usbDriverFilePath = "\"" + this.WorkDir + "usb_driver\\*.inf\"";
                // -a adds every .inf matched in usb_driver and -i installs it on matching devices.
                // The quotes keep a WorkDir with spaces intact.
                string usbPNUtil = "pnputil -i -a " + usbDriverFilePath;
                CCmdWriter.WriteLine(usbPNUtil);
            }
        }

        //*.bat file
        private void ExecueShellCmd()
        {
            new Process()
            {
                // Starts the batch file without waiting for it, so the driver install can still be
                // running when the next steps begin. The working directory is WorkDir without its
                // trailing backslash.
                StartInfo = { UseShellExecute = true, WorkingDirectory = WorkDir.Substring(0, WorkDir.Length - 1), FileName = WorkDir + "InstallUSBDriver.bat", CreateNoWindow = true }
            }.Start();
        }

        //Install Runtime
        private void ExecueShellInstallCmd()//*.bat
        {
            Process myProcess = new Process();
            myProcess.StartInfo.UseShellExecute = true;
            myProcess.StartInfo.WorkingDirectory = WorkDir.Substring(0, WorkDir.Length - 1);
            myProcess.StartInfo.FileName = WorkDir + "InstallCmd.bat";
            myProcess.StartInfo.CreateNoWindow = true;
            myProcess.StartInfo.UseShellExecute = false;
            myProcess.Start();
        }

        /// <summary>
        /// Execute Command 
        /// </summary>
        /// <param name="CmdList">Command List</param>
        private void ExecuteCmd(List<String> CmdList)
        {
            Process myProcess = new Process();
            myProcess.StartInfo.FileName = "cmd.exe";
            myProcess.StartInfo.UseShellExecute = false;
            myProcess.StartInfo.RedirectStandardInput = true;
            myProcess.StartInfo.RedirectStandardOutput = true;
            myProcess.StartInfo.RedirectStandardError = true;
            myProcess.StartInfo.CreateNoWindow = true;

            //Start CMD 
            myProcess.Start();
            // Each command line reaches cmd as soon as it is written.
            myProcess.StandardInput.AutoFlush = true;

            //Execute Cmdlist   
            for (int i = 0; i < CmdList.Count; i++)
            {
                myProcess.StandardInput.WriteLine(CmdList[i]);
            }
            // Ends cmd so ReadToEnd can return. A list that ends with its own exit has cmd quit at
            // that point instead.
            myProcess.StandardInput.WriteLine("exit");

            //Read command output
            myProcess.StandardOutput.ReadToEnd();
            myProcess.WaitForExit();
            myProcess.Close();
        }

        private void LogWrite(string str)
        {
            try
            {
                // Failures are swallowed so a missing resource folder or a locked log never stops
                // the caller. Each entry is followed by a blank line, since WriteLine adds a
                // newline after the "\n".
                using (StreamWriter log = new StreamWriter(this.WorkDir + "resource\\Setup.log", true))
                {
                    log.WriteLine(DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss] ") + str + "\n");
                }
            }
            catch (Exception)
            {
            }
        }
        private static bool IsRootPath(string path)
        {
            // A drive root with its backslash, such as "D:\" (3 characters), is rejected. Any
            // 4-character value ending in a backslash is rejected too, while "D:\a\" (5) passes.
            return ((path.Length == 3 || path.Length == 4) && path.EndsWith("\\"));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
