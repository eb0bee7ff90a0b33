/*
 * Loads plug-in objects from the DLLs in a plugin folder under the current directory and looks
 * them up by the last segment of their type name. Each manager builds its own list when
 * constructed. Instance returns one lazily created shared manager, while Creator makes a new one
 * and registers it in plugList so that Destory can clear the list of each registered manager. When
 * the folder is absent, plugs stays null and both lookups return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlugInInterface;
using System.Windows;
using System.Reflection;
using System.IO;

namespace iDetector
{
    /// <summary>
    /// 插件服务类(单例)
    /// </summary>
    internal class PlugInsManager
    {
        #region 插件列表
        private List<IPlugIn> plugs;
        public List<IPlugIn> Plugs
        {
            get
            {
                return this.plugs;
            }
        }
        #endregion

        #region 单例模式
        private static PlugInsManager plugInstance;

        public static PlugInsManager Instance()
        {
            if (null == plugInstance)
            {
                plugInstance = new PlugInsManager();
            }

            return plugInstance;
        }

        /// <summary>
        /// Unlike Instance, each call loads every plug-in again into a new manager.
        /// </summary>
        public static PlugInsManager Creator()
        {
            var obj = new PlugInsManager();
            plugList.Add(obj);
            return obj;
        }
        
        static List<PlugInsManager> plugList = new List<PlugInsManager>();

        public static void Destory()
        {
            // Clear removes each instance from plugList, so a copy of the list is walked.
            foreach (PlugInsManager ins in plugList.ToList())
            {
                ins.Clear();
            }
            plugList.Clear();
        }

        /// <summary>
        /// A manager whose folder was missing returns here and stays in plugList until Destory
        /// empties the list.
        /// </summary>
        public void Clear()
        {
            if (plugs == null)
            {
                return;
            }
            plugs.Clear();
            plugList.Remove(this);
        }

        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        private PlugInsManager()
        {
            // A relative path, so it resolves against the process's current directory.
            DirectoryInfo dir = new DirectoryInfo(@"./plugin/");

            if (!Utility.IsDirectoryExisted(dir.FullName))
            {
                return;
            }

            plugs = new List<IPlugIn>();
            List<FileInfo> plugInFiles = dir.GetFiles("*.dll").ToList<FileInfo>();

            foreach (FileInfo plugInfile in plugInFiles)
            {
                try
                {
                    // A file that fails to load or to list its exported types is skipped.
                    var assembly = Assembly.LoadFrom(plugInfile.FullName);
                    var Types = assembly.GetExportedTypes();
                    foreach (var type in Types)
                    {
                        try 
                        {
                            // Each exported type is instantiated through its parameterless
                            // constructor to test for IPlugIn, and a second, separate instance is
                            // the one kept. Types that throw here, such as those without such a
                            // constructor, are skipped.
                            if (assembly.CreateInstance(type.FullName) is IPlugIn)
                            {
                                plugs.Add(assembly.CreateInstance(type.FullName) as IPlugIn);
                            }
                        }
                        catch{}
                    }                    
                }
                catch
                {
                    continue;
                }
            }
        }

        #endregion

        public object GetPlugElementByClassName(string name)
        {
            if (plugs == null)
            {
                return null;
            }
            foreach (IPlugIn plugin in plugs)
            {
                string str = plugin.GetType().FullName;
                //处理获取窗体名
                string pluginName = str.Substring(
                    str.LastIndexOf(".") + 1, str.Length - str.LastIndexOf(".") - 1);
                // pluginName is the text after the last dot of the full type name: "A.B.CalibWnd"
                // gives "CalibWnd". A name with no dot is used whole, because LastIndexOf returns
                // -1.
                if (pluginName.Equals(name))
                {
                    // The first match wins, and the element comes from that plug-in's
                    // LoadComponent.
                    return plugin.LoadComponent();
                }
            }
            return null;
        }

        public IPlugIn GetPlugObjByClassName(string name)
        {
            if (plugs == null)
            {
                return null;
            }
            foreach (IPlugIn plugin in plugs)
            {
                string str = plugin.GetType().FullName;
                //处理获取窗体名
                string pluginName = str.Substring(
                    str.LastIndexOf(".") + 1, str.Length - str.LastIndexOf(".") - 1);
                if (pluginName.Equals(name))
                {
                    // Uses the same name match as GetPlugElementByClassName but returns the
                    // plug-in object itself.
                    return plugin;
                }
            }
            return null;
        }
    }
}
