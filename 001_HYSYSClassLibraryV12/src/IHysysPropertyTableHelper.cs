/*
 * Declares operations for managing fluid packages and assays. It covers creating, updating,
 * renaming and removing fluid packages, and creating assays from XML, CSV, a file, a library or
 * manual entry. It also covers restoring saved assays, characterizing them and switching their
 * fluid package. Creation calls return a Guid, and that id is the handle every later call on the
 * same package or assay takes. Other members set display units, toggle autocharacterization and
 * publish property add or remove events.
 */
using System;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure.DataType;

namespace BelneLia.TorroRex.HysysHostWrapper
{
    public interface IHysysPropertyTableHelper
    {
        Guid CreateFluidPackage(string name, string xmldata);
        void RemoveFluidPackage(Guid fpid, string name);
        void UpdateFluidPackage(Guid fpid, string xmldata);
        void UpdateFluidPackageName(Guid fpid, string newName);
        string GetCharacterizeData(Guid assayId);
        Guid CreateAssayFromXml(string FPName, string xmldata);
        void CharacterizeAssay(Guid assayId, string method);
        Guid CreateAssayFromCSVFile(string FPName, string csvData);
        void SetDisplayUnits(string baseUnitSetName, System.Collections.Generic.Dictionary<string, string> hysysDisplayUnitDic);
        void UpdateDisplayUnits(string baseUnitSetName, System.Collections.Generic.Dictionary<string, string> hysysDisplayUnitDic);
        Guid RestoreHYSYSAssay(string FPName, string assayInputData, string assayResultData);
        /// <summary>
        /// bCharacterizedOK is passed by reference so characterization success comes back alongside
        /// the new id; isSimEnv defaults to false.
        /// </summary>
        Guid RestoreRefsysAssay(string FPName, string assayInputData, string assayResultData, ref bool bCharacterizedOK,bool isSimEnv=false);
        Guid CreateAssayFromFileInSimEnv(VALVARIANewAssaysOptions opt = null);
        Guid CreateAssayFromLibraryInSimEnv(VALVARIANewAssaysOptions opt = null);
        Guid CreateAssayManuallyInSimEnv(VALVARIANewAssaysOptions opt = null);
        void EditSelectedAssayInSimEnv(Guid assayId);
        void EditSelectedAssayInSimEnv(Guid assayId, string streamname);
        Guid CloneAssayInSimEnv(Guid existedID, string nameTo);
        bool RemoveAssayInSimEnv(Guid existedID);
        void SwitchAssayFluidPackageInSimEnv(Guid assayID, Guid newFPID);
        void SetAutocharacterizationForAllAssays(bool bAutocharacaterize);
        void SetAutocharacterizationForAssaysInSimEnv(bool bAutocharacaterize);
        void SetAutocharacterizationForAssays(System.Collections.Generic.List<Guid> AssayList, bool bAutocharacaterize);
        void EditUserProperty(IValvariaProperty userprop);
        void PublishEventForAddingProperty(Guid propertyid);
        void PublishEventForRemovingProperty(Guid propertyid);
    }
}
