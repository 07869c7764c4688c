/*
 * Declares read and write access to assay table data by cut, where each cut is addressed by its
 * initial and final boiling point pair (cutIBP, cutFBP). The list methods return cut names and
 * property instances for the input-or-result, pure-component and distillation tables. The getters
 * read one value at a cut, and the setters write one. Getters take isInput to choose input or
 * result data, while setters take no such flag and are named for input only.
 */
using System;
using System.Collections.Generic;

namespace BelneLia.TorroRex.HysysHostWrapper
{
    public interface IHysysObjectLinkSupport
    {
        List<string> GetAssayInputOrResultTableCuts(Guid assayID, bool isInput);
        List<string> GetAssayPureComponentTableCuts(Guid assayID, bool isInput);
        List<string> GetAssayDistillationTableCuts(Guid assayID, bool isInput);
        List<string> GetAssayInputOrResultTablePropertyInstances(Guid assayID, bool isInput);
        List<string> GetAssayPureComponentTablePropertyInstances(Guid assayID, bool isInput);
        List<string> GetAssayDistillationTablePropertyInstances(Guid assayID, bool isInput);

        double GetAssayInputOrResultCutPropertyValue(Guid assayID, bool isInput,
            double cutIBP, double cutFBP, 
            string propertyName, double parameterValue, string parameterUnit);

        double GetAssayInputOrResultCutPropertyValue(Guid assayID, bool isInput,
            double cutIBP,double cutFBP, 
            string propertyName, double parameterValue, string parameterUnit, string method, string preserved);
        double GetAssayPureComponentCutPropertyValue(Guid assayID, bool isInput,
            double cutIBP, double cutFBP, string componentname, int iBasis);
        double GetAssayDistillationCutPropertyValue(Guid assayID, bool isInput, 
            double cutIBP, double cutFBP, double yield, int iCurveType, int iBasis);

        /// <summary>
        /// Each setter reports its outcome as a bool instead of returning the stored value.
        /// </summary>
        bool SetAssayInputCutPropertyValue(Guid assayID,
            double cutIBP, double cutFBP, 
            string propertyName, double parameterValue, string parameterUnit, double propertyValue);
        bool SetAssayPureComponentCutPropertyValue(Guid assayID,
            double cutIBP, double cutFBP, string componentName, int iBasis, double componentValue);
        
        /// <summary>
        /// Basis and curve-type come in the opposite order from
        /// GetAssayDistillationCutPropertyValue, so callers passing both ints must follow each
        /// signature separately.
        /// </summary>
        bool SetAssayDistillationCutPropertyValue(Guid assayID, 
            double cutIBP, double cutFBP, 
            double yield, int iBasis, int iCurveType, double distillationTemperature);
    }
}
