/*
 * Removes an installed directory tree in two steps: DirWithUnActiveTTF first unloads the font
 * files it holds, then DeleteDir deletes what it can, bottom up, leaving anything locked in place.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace EvriVio.Uninstall.Utils
{
    public static class FounderFile
    {
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        private static extern bool RemoveFontResource(string lpFileName);

        /// <summary>
        /// 删除目录下能删除的文件和子目录，目录空了再删除目录本身。
        /// 删不掉的文件（正在运行的卸载程序、使用中的字体）留下，其余继续删除。
        /// </summary>
        public static void DeleteDir(string dir)
        {
            if (!Directory.Exists(dir))
                return;
            foreach (string file in Directory.GetFiles(dir))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception)
                {
                }
            }
            // Subdirectories are cleared after this directory's files and before the emptiness
            // check, so a subtree that empties fully is already gone; e.g. root\top.txt plus
            // root\a\b\font.ttf removes top.txt, then font.ttf, b, a and finally root.
            foreach (string subDir in Directory.GetDirectories(dir))
            {
                DeleteDir(subDir);
            }
            if (Directory.GetFileSystemEntries(dir).Length == 0)
                Directory.Delete(dir);
        }

        /// <summary>
        /// 卸载目录下所有字体文件（.ttf .otf .ttc），之后才能删除
        /// </summary>
        public static void DirWithUnActiveTTF(string dir)
        {
            // Unlike DeleteDir, Directory.GetFiles throws if dir is missing; the extension is
            // lowercased so .TTF also matches, and a failed unload is ignored.
            foreach (string file in Directory.GetFiles(dir, "*.*", SearchOption.AllDirectories))
            {
                string extension = Path.GetExtension(file).ToLower();
                if (extension == ".ttf" || extension == ".otf" || extension == ".ttc")
                    RemoveFontResource(file);
            }
        }
    }
}
