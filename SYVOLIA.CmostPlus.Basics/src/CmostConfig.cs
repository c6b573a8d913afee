#region Using Directives
using System;
using System.ComponentModel;
using SYVOLIA.CmostPlus.Exceptions;

#endregion Using Directives
namespace SYVOLIA.CmostPlus.Basics
{
    #region enum

    /// <summary>
    /// The converter controls how these values are listed and converted for display.
    /// </summary>
    [TypeConverter(typeof(FormulaLanguagesConverter))]
    public enum FormulaLanguages
    {
        Python = 0,
        /// <summary>
        /// Stored values map to these numbers, so reordering or renumbering would misread saved
        /// settings.
        /// </summary>
        CmostExpression = 1,//do not change the order of the values, the order is determined by the content of config.xml (so we hide it from UI)
        SyvoliaBuilder = 2,
    }

    /// <summary>
    /// Values related to StandardValues of TypeConverter
    /// </summary>
    public enum StandardValuesType
    {
        /// <summary>
        /// None means no standard value list is supplied.
        /// </summary>
        None = 0,
        CharacteristicTimeGuid = 1,
        UserDefinedTimeSeriesGuid = 2,
        ParameterGuid = 3,
        ObjectiveFunctionGuid = 4,
        PvdDefinitionGuid = 5,
        OriginName = 6,
        PropertyName = 7,
        WellNameForPropertyVsDistance = 8,
        PropertyNameForPropertyVsDistance = 9,
        OriginNameWithoutBlock = 10,
        PropertyOrStaticProperty = 11,
        CmostPetrelParameterList = 12,
        PvdOriginName = 13,
        PvdProperty = 14,
    }

    /// <summary>
    /// Selects what the formula editor uses as context when collecting parameters and variables.
    /// </summary>
    public enum FormulaEditContextTypes
    {
        CmostInputObject = 0,
        GetParVarsAllDelegate = 1,
        GetParVarsPartialDelegate = 2,
        NewObjectStructure = 3,
        SummaryStatistics = 4,
        UserDefinedTimeSeries = 5,
    }

    public enum CompressionAlgorithm
    {
        None,
        Deflate,
        Gzip,
    }

    public enum CmostMessageTypes
    {
        Error, Warning, Information, Question
    }

    public enum MessageButtons
    {
        OkCancel,
        YesNo,
        Ok,
        YesNoCancel
    }
    #endregion enum

    #region interface
    /// <summary>
    /// Objects implementing this are identified by their Guid rather than by name.
    /// </summary>
    public interface IGuidObject
    {
        Guid Guid { get; }
    }

    public interface IGuidWithName
    {
        Guid Guid { get; }
        string Name { get; }
    }

    /// <summary>
    /// Implementers upgrade state loaded from older files to the current form.
    /// </summary>
    public interface INeedBackwardCompatibility
    {
        void EnforceBackwardCompatibility();
    }

    /// <summary>
    /// Implement this interface for those uiproperties which host a local formulatextbox
    /// </summary>
    public interface IFormulaHost
    {
        string Formula { get; set; }
        FormulaEditContextTypes FormulaEditContextType { get; }
        /// <summary>
        /// The context argument is interpreted according to FormulaEditContextType.
        /// </summary>
        System.Collections.Generic.Dictionary<string, string> GetEditModeDataTransferVars(object context);
    }
    #endregion interface
}
