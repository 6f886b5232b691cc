/*
 * Stores the player's profile as XML through a SaveDevice, in the same container as the options
 * but under its own file name. A new profile starts with an empty playing history, a sorted
 * dictionary keyed by int whose entries record a date, a rank and a completion flag. Save and Load
 * use the same ready and file-exists checks as the options.
 */
namespace Astralia
{
    using System;
    using System.Collections.Generic;
    using Astralia.Attributes;
    using EasyStorage;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Toolkit;

    class Comp : IComparer<int>
    {
        /// <summary>
        /// Ascending order by int.CompareTo, so -1 sorts before 3.
        /// </summary>
        public int Compare(int x, int y)
        {
            return x.CompareTo(y);
        }
    }

    public class Profile
    {
        private const string ContainerName = "AstraliaData";
        private const string FileNameProfile = "Profile";

        private readonly XmlStoreable<ProfileData> storeableData;
        public ProfileData Data;

        public Profile()
        {
            Data = new ProfileData();
            // The history starts empty, so a profile that was never loaded still has a collection
            // to add to.
            Data.PlayingHistory =
                new SerializableCfSortedDictionary<int, HistoryEntry>();

            storeableData = new XmlStoreable<ProfileData>(FileNameProfile);

        }

        public void Save(SaveDevice saveDevice)
        {
            try
            {
                // When the device is not ready, nothing is written and no error is raised.
                if (saveDevice.IsReady)
                {
                    storeableData.Data = Data;
                    saveDevice.SaveAsync(ContainerName, FileNameProfile, stream =>
                    {
                        storeableData.Save(stream);
                    });
                }
            }
            catch (Exception)
            {
            }
        }

        public void Load(SaveDevice saveDevice)
        {
            try
            {
                // Data changes only in the callback, after the stored XML is read back.
                if (saveDevice.IsReady &&
                    saveDevice.FileExists(ContainerName, FileNameProfile))
                {
                    saveDevice.Load(ContainerName, FileNameProfile, stream =>
                    {
                        storeableData.Load(stream);
                        Data = storeableData.Data;
                    });
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// A value type, so a copy read from the history dictionary has to be written back to change
    /// the stored entry.
    /// </summary>
    public struct HistoryEntry
    {
        public DateTime Date;
        public string Rank;
        public bool Completed;

        public HistoryEntry(DateTime date, string rank, bool completed)
        {
            Date = date;
            Rank = rank;
            Completed = completed;
        }
    }

}
