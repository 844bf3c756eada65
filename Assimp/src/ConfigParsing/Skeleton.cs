/*
 * Reads the skeleton classes under CfgSkeletons of a config tree into a name-to-entry lookup, and
 * models bones as a named tree. Skeleton.Parse must run after _entry is set and before
 * HasSkeleton, because HasSkeleton only consults the lookup. Bone.Find searches a bone and all of
 * its descendants.
 */
using System.Collections.Generic;
using System.Linq;

namespace Assimp.ConfigParsing
{
    public class Skeleton : IConfigData
    {
        /// <summary>
        /// Maps each skeleton class name to its entry pointer. Only Parse fills it, and Parse never
        /// clears it, so entries from earlier calls remain.
        /// </summary>
        public Dictionary<string, nint> _skeletonEntries = new Dictionary<string, nint>();
        public nint _entry;

        public bool HasSkeleton(string name)
        {
            return _skeletonEntries.ContainsKey(name);
        }

        /// <summary>
        /// Fills the lookup from the classes under CfgSkeletons, the way Model.ParseModels reads
        /// CfgModels.
        /// </summary>
        public void Parse()
        {
            var cfgSkeletonsEntryPointer = ConfigParser.FindEntry(_entry, "CfgSkeletons");
            if (Entry.Zero == cfgSkeletonsEntryPointer)
            {
                ConfigParser.Logger("Could not find CfgSkeletons entry.");
                return;
            }

            var numberOfEntries = ConfigParser.GetEntryCount(cfgSkeletonsEntryPointer);
            for (ulong i = 0; i < numberOfEntries; i++)
            {
                var skeletonEntryPointer = ConfigParser.GetEntry(cfgSkeletonsEntryPointer, i);
                var skeletonName = ConfigParser.IntPtrToString(ConfigParser.GetName(skeletonEntryPointer));
                // Entries with a null or empty name are skipped rather than stored under an empty
                // key.
                if (string.IsNullOrEmpty(skeletonName)) continue;
                // Indexer assignment is used instead of Add, so a repeated name replaces the
                // earlier pointer instead of throwing.
                _skeletonEntries[skeletonName] = skeletonEntryPointer;
            }
        }
    }

    public class Bone
    {
        public string _name;
        public List<Bone> _children;

        public Bone()
        {
            _name = "";
            _children = new List<Bone>();
        }

        public Bone(string boneName)
        {
            _name = boneName;
            _children = new List<Bone>();
        }

        /// <summary>
        /// Shares the given list rather than copying it, so later changes to that list show up in
        /// this bone's children.
        /// </summary>
        private Bone(string boneName, List<Bone> childBones)
        {
            _name = boneName;
            _children = childBones;
        }

        ~Bone()
        {
        }

        /// <summary>
        /// Searches depth-first in pre-order: this bone first, then each child subtree in list
        /// order, and returns the first match or null. For example, with root A having children B
        /// and C, Find("C") checks A, searches all of B's subtree, then returns C.
        /// </summary>
        public Bone Find(string boneName)
        {
            Bone boneFound = null;

            if (_name == boneName)
            {
                boneFound = this;
            }
            else
            {
                for (var i = 0; i < _children.Count(); i++)
                {
                    boneFound = _children[i].Find(boneName);
                    if (boneFound != null)
                    {
                        break;
                    }
                }
            }

            return boneFound;
        }
    }
}
