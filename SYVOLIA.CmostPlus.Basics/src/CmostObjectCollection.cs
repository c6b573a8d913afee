/*
 * Abstract collection whose subclasses supply their direct children through GetAllCmostObjects;
 * the other methods walk that list and recurse into any child that is itself a collection.
 * AssignNameManager pushes one shared collection down the tree, so GetNextUniqueName checks
 * candidate names against that manager's full name set instead of only the local subtree.
 * GetGuidWithNameCollection gathers guid and name pairs at every depth, and the name list and
 * unique-name step build on it. CanImportCmostObject looks only at the direct children.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYVOLIA.CmostPlus.Basics
{
    public abstract class CmostObjectCollection : CmostRootObject
    {
        #region themethod(s)

        public abstract List<CmostRootObject> GetAllCmostObjects();

        #endregion themethod(s)

        #region manage NameManager

        /// <summary>
        /// Sets the manager here and then on every nested collection at any depth; only
        /// sub-collections present at the time of the call are reached.
        /// </summary>
        public void AssignNameManager(CmostObjectCollection nameManager)
        {
            myNameManager = nameManager;

            List<CmostObjectCollection> subCollections = GetAllCmostObjects().OfType<CmostObjectCollection>().ToList();
            foreach (CmostObjectCollection subCol in subCollections)
            {
                subCol.AssignNameManager(nameManager);
            }
        }

        public CmostObjectCollection GetNameManager()
        {
            return myNameManager;
        }

        /// <summary>
        /// Stays null until AssignNameManager runs; while it is null, GetNextUniqueName checks only
        /// this collection's own subtree.
        /// </summary>
        private CmostObjectCollection myNameManager = null;

        #endregion manage NameManager

        //obtain existing named object GUID, notice that only NAMED OBJECT
        public List<GuidWithName> GetGuidWithNameCollection()
        {
            List<GuidWithName> guidNameList = new List<GuidWithName>();

            List<CmostRootObject> allCmostObjects = GetAllCmostObjects();
            foreach (CmostRootObject rootObj in allCmostObjects)
            {
                CmostNamedRootObject namedRootObject = rootObj as CmostNamedRootObject;
                if (namedRootObject != null)
                {
                    guidNameList.Add(new GuidWithName(namedRootObject.Guid, namedRootObject.Name));
                }

                //we also need to expand subCollection 
                CmostObjectCollection subCollection = rootObj as CmostObjectCollection;
                // A sub-collection adds all of its nested pairs first, then its own pair if it is
                // named, so named collections appear in the list after their contents.
                if (subCollection != null)
                {
                    guidNameList.AddRange(subCollection.GetGuidWithNameCollection());

                    //we also add collection object
                    CmostNamedObjectCollection namedCollection = subCollection as CmostNamedObjectCollection;
                    if (namedCollection != null)
                        guidNameList.Add(new GuidWithName(namedCollection.Guid, namedCollection.Name));
                }
            }

            return guidNameList;
        }

        public List<string> GetExistingNames()
        {
            return GetGuidWithNameCollection().Select(guidWithName => guidWithName.Name).ToList();
        }

        public string GetNextUniqueName(string prefix)
        {
            // The manager's name set is used when one is assigned, so names stay unique across the
            // whole tree; the uniqueness check ignores case.
            return (myNameManager != null ? myNameManager.GetExistingNames() : GetExistingNames()).CmostGetUniqueNameIgnoreCase(prefix, 3);
        }

        public bool CanImportCmostObject(CmostRootObject cmostObject)
        {
            List<CmostRootObject> allCmostObjects = GetAllCmostObjects();
            // Only direct children are checked, so an object with the same Guid deeper inside a
            // sub-collection does not block the import.
            return !allCmostObjects.CmostContainsObjectWithGuid(cmostObject.Guid);
        }

        public List<CmostRootObject> GetAllCmostObjectsRecursive()
        {
            // Direct children come first, then each sub-collection's recursive contents, in list
            // order: children [A, C] with C holding [B] give [A, C, B].
            List<CmostRootObject> cmostObjects = GetAllCmostObjects();

            List<CmostRootObject> cmostObjectsRecursive = new List<CmostRootObject>();
            cmostObjectsRecursive.AddRange(cmostObjects);

            List<CmostObjectCollection> subCollections = cmostObjects.OfType<CmostObjectCollection>().ToList();
            foreach (CmostObjectCollection subCol in subCollections)
                cmostObjectsRecursive.AddRange(subCol.GetAllCmostObjectsRecursive());

            return cmostObjectsRecursive;
        }
    }
}
