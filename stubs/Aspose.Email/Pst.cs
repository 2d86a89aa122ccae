// Plain stand-in for Aspose.Email's Outlook PST storage (a paid library that is not served
// here): no served package writes the PST format, so the store is written as a zip archive with
// one Outlook MSG entry per item under its folder path.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Aspose.Email.Mapi;

namespace Aspose.Email.Storage.Pst
{
    /// <summary>
    /// The version argument of Create is ignored in this stub, while Aspose.Email uses it to choose
    /// the PST format the new file is written in.
    /// </summary>
    public enum FileFormatVersion
    {
        Unicode
    }

    public enum StandardIpmFolder
    {
        Inbox
    }

    public class FolderInfo
    {
        private readonly List<FolderInfo> subFolders = new List<FolderInfo>();
        private readonly List<byte[]> items = new List<byte[]>();

        internal FolderInfo(string displayName)
        {
            DisplayName = displayName;
        }

        internal string DisplayName { get; private set; }

        public void ChangeDisplayName(string displayName)
        {
            DisplayName = displayName;
        }

        public FolderInfo GetSubFolder(string name)
        {
            return subFolders.Find(folder => folder.DisplayName == name);
        }

        /// <summary>
        /// The container class argument is ignored in this stub, while Aspose.Email records it as
        /// the new folder's container class.
        /// </summary>
        public FolderInfo AddSubFolder(string name, string containerClass)
        {
            FolderInfo folder = new FolderInfo(name);
            subFolders.Add(folder);
            return folder;
        }

        public void AddMapiMessageItem(MapiCalendar item)
        {
            using (MemoryStream msg = new MemoryStream())
            {
                item.Save(msg);
                items.Add(msg.ToArray());
            }
        }

        internal void WriteTo(ZipArchive archive, string path)
        {
            for (int i = 0; i < items.Count; i++)
            {
                using (Stream entry = archive.CreateEntry(path + (i + 1) + ".msg").Open())
                    entry.Write(items[i], 0, items[i].Length);
            }
            foreach (FolderInfo folder in subFolders)
            {
                archive.CreateEntry(path + folder.DisplayName + "/");
                folder.WriteTo(archive, path + folder.DisplayName + "/");
            }
        }
    }

    public class PersonalStorage : IDisposable
    {
        private readonly string path;
        private readonly Dictionary<StandardIpmFolder, FolderInfo> predefined = new Dictionary<StandardIpmFolder, FolderInfo>();

        private PersonalStorage(string path)
        {
            this.path = path;
            Store = new FolderInfo(string.Empty);
        }

        public FolderInfo Store { get; }

        public static PersonalStorage Create(string path, FileFormatVersion version)
        {
            File.Create(path).Dispose();
            return new PersonalStorage(path);
        }

        public FolderInfo CreatePredefinedFolder(string name, StandardIpmFolder folder)
        {
            predefined[folder] = Store.GetSubFolder(name) ?? Store.AddSubFolder(name, null);
            return predefined[folder];
        }

        public FolderInfo GetPredefinedFolder(StandardIpmFolder folder)
        {
            FolderInfo found;
            return predefined.TryGetValue(folder, out found) ? found : CreatePredefinedFolder(folder.ToString(), folder);
        }

        // The store is written out when it is closed.
        public void Dispose()
        {
            using (ZipArchive archive = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
                Store.WriteTo(archive, string.Empty);
        }
    }
}
