/*
 * Defines the payloads and event types exchanged through the Composite event aggregator: assay
 * changes, deletions and auto-characterize requests, fluid package changes and validity checks,
 * messages to HYSYS, requests for missing component and unit data, global unit set changes and
 * property customization. Each event class derives from CompositePresentationEvent of its args
 * type and adds nothing, so publishers and subscribers meet on that type alone. Members fixed at
 * construction have private setters. Those with public setters, such as IsValid, Formula and the
 * ToSI values, can be filled in by a subscriber and read back by the publisher.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Composite.Events;

namespace BelneLia.TorroRex.Infrastructure
{
    public enum VALVARIAAssayChangedType
    {
        /// <summary>
        /// AssayCreated is an alias of Create, both 0, so FluidPackage is 1, UpdateRefeeding 2 and
        /// UpdateDuty 3; the two names compare equal and cannot both be case labels in one switch.
        /// </summary>
        Create,
        AssayCreated = Create,
        FluidPackage,
        UpdateRefeeding,
        UpdateDuty
    }

    /// <summary>Which input table of the assay a change came from.</summary>
    public enum VALVARIAAssayInputChangeSource
    {
        InputTableCell,
        ComponentTableCell,
        DistillationTableCell
    }

    public class VALVARIAAssayChangeEventArgs : EventArgs
    {
        /// <summary>
        /// AssaysID keeps the caller's list rather than a copy, so later changes to that list show
        /// through the args.
        /// </summary>
        public VALVARIAAssayChangeEventArgs(VALVARIAAssayChangedType changedType, List<Guid> assaysID)
        {
            ChangedType = changedType;
            AssaysID = assaysID;
        }

        /// <summary>
        /// Chains to the two-argument constructor, then sets IsFromHost; with the other
        /// constructors IsFromHost stays false.
        /// </summary>
        public VALVARIAAssayChangeEventArgs(VALVARIAAssayChangedType changedType, List<Guid> assaysID, bool isFromHost)
            : this(changedType, assaysID)
        {
            IsFromHost = isFromHost;
        }

        /// <summary>
        /// Chains the same way and sets CaseId; with the other constructors CaseId keeps its
        /// default until it is assigned through its public setter.
        /// </summary>
        public VALVARIAAssayChangeEventArgs(VALVARIAAssayChangedType changedType, List<Guid> assaysID, Guid caseId)
            : this(changedType, assaysID)
        {
            CaseId = caseId;
        }

        public VALVARIAAssayChangedType ChangedType { get; private set; }
        public List<Guid> AssaysID { get; private set; }
        public bool IsFromHost { get; private set; }
        public Guid CaseId { get; set; }
        /// <summary>
        /// No constructor sets this, so it defaults to InputTableCell, the first member, unless a
        /// publisher assigns it.
        /// </summary>
        public VALVARIAAssayInputChangeSource InputChangeSource { get; set; }
        public object Sender { get; set; }
    }

    public class VALVARIAAssayChangeEvent : CompositePresentationEvent<VALVARIAAssayChangeEventArgs>
    {
    }

    public class VALVARIAAssayDeletedEventArgs : EventArgs
    {
        public VALVARIAAssayDeletedEventArgs(List<Guid> assaysID, Guid caseId)
        {
            AssaysID = assaysID;
            CaseId = caseId;
        }

        public List<Guid> AssaysID { get; private set; }
        /// <summary>
        /// Both members are fixed at construction; these args carry no change type, only the
        /// removed ids and their case.
        /// </summary>
        public Guid CaseId { get; private set; }
    }

    public class VALVARIAAssayDeletedEvent : CompositePresentationEvent<VALVARIAAssayDeletedEventArgs>
    {
    }

    public class VALVARIASetAssayAutoCharacterizeFlagEventArgs : EventArgs
    {
        public VALVARIASetAssayAutoCharacterizeFlagEventArgs(List<Guid> assaysID)
        {
            AssaysID = assaysID;
        }

        public List<Guid> AssaysID { get; private set; }
    }

    public class VALVARIASetAssayAutoCharacterizeFlagEvent : CompositePresentationEvent<VALVARIASetAssayAutoCharacterizeFlagEventArgs>
    {
    }

    public enum HYSYSFluidPackageChangeType
    {
        AddPackage,
        DeletePackage,
        UpdateName,
        UpdatePackage
    }

    public class AFAMHYSYSFluidPackageEventArgs : EventArgs
    {
        /// <summary>
        /// Both names are passed for every change type; CaseId is the one member left for the
        /// publisher to set afterwards.
        /// </summary>
        public AFAMHYSYSFluidPackageEventArgs(HYSYSFluidPackageChangeType changeType, Guid fluidPackageId, object sender, string oldName, string newName)
        {
            ChangeType = changeType;
            FluidPackageId = fluidPackageId;
            Sender = sender;
            OldName = oldName;
            NewName = newName;
        }

        public HYSYSFluidPackageChangeType ChangeType { get; private set; }
        public Guid FluidPackageId { get; private set; }
        public object Sender { get; private set; }
        public string OldName { get; private set; }
        public string NewName { get; private set; }
        public Guid CaseId { get; set; }
    }

    public class AFAMHYSYSFluidPackageEvent : CompositePresentationEvent<AFAMHYSYSFluidPackageEventArgs>
    {
    }

    /// <summary>The answer a subscriber (the HYSYS side) gives on whether a fluid package can be used.</summary>
    public class VALVARIAConfirmFluidPackageIsValidEventArgs : EventArgs
    {
        public VALVARIAConfirmFluidPackageIsValidEventArgs(Guid fluidPackageId, string fluidPackageName)
        {
            FluidPackageId = fluidPackageId;
            FluidPackageName = fluidPackageName;
        }

        public Guid FluidPackageId { get; private set; }
        public string FluidPackageName { get; private set; }
        /// <summary>
        /// IsValid starts false and stays false unless a subscriber sets it during the publish.
        /// </summary>
        public bool IsValid { get; set; }
    }

    public class VALVARIAConfirmFluidPackageIsValidEvent : CompositePresentationEvent<VALVARIAConfirmFluidPackageIsValidEventArgs>
    {
    }

    public enum AMToHYSYSMessageType
    {
        Message_To_HYSYS,
        Error_To_HYSYS,
        Assay_Text
    }

    public class VALVARIAPublishMessageToHYSYSEventArgs : EventArgs
    {
        public VALVARIAPublishMessageToHYSYSEventArgs(Guid caseId, string message, int messageLevel, AMToHYSYSMessageType messageType)
        {
            CaseId = caseId;
            Message = message;
            MessageLevel = messageLevel;
            MessageType = messageType;
        }

        public Guid CaseId { get; private set; }
        public string Message { get; private set; }
        public int MessageLevel { get; private set; }
        public AMToHYSYSMessageType MessageType { get; private set; }
    }

    public class VALVARIAPublishMessageToHYSYSEvent : CompositePresentationEvent<VALVARIAPublishMessageToHYSYSEventArgs>
    {
    }

    /// <summary>Asks a subscriber (the HYSYS side) for the data of a component the component list does not hold.</summary>
    public class VALVARIACustomizeComponentEventArgs : EventArgs
    {
        public VALVARIACustomizeComponentEventArgs(string casNumber, string fluidPackageName, string hysysComponentName)
        {
            CASNumber = casNumber;
            FluidPackageName = fluidPackageName;
            HYSYSComponentName = hysysComponentName;
        }

        /// <summary>
        /// CASNumber and HYSYSComponentName can be rewritten by a subscriber, unlike
        /// FluidPackageName. Formula and PropertiesXMLString stay null until a subscriber fills
        /// them.
        /// </summary>
        public string CASNumber { get; set; }
        public string FluidPackageName { get; private set; }
        public string HYSYSComponentName { get; set; }
        public string Formula { get; set; }
        public string PropertiesXMLString { get; set; }
    }

    public class VALVARIACustomizeComponentEvent : CompositePresentationEvent<VALVARIACustomizeComponentEventArgs>
    {
    }

    /// <summary>Asks a subscriber (the HYSYS side) for the conversion to SI of a unit the dimension does not hold; NaN until answered.</summary>
    public class VALVARIACustomizeUnitEventArgs : EventArgs
    {
        public VALVARIACustomizeUnitEventArgs(string dimensionName, string unitName)
        {
            DimensionName = dimensionName;
            UnitName = unitName;
            // NaN marks an unanswered request. Readers must test with double.IsNaN, because NaN ==
            // NaN is false, so comparing against NaN never detects it.
            ToSICoefficient = double.NaN;
            ToSIOffset = double.NaN;
        }

        public string DimensionName { get; private set; }
        public string UnitName { get; private set; }
        public double ToSICoefficient { get; set; }
        public double ToSIOffset { get; set; }
    }

    public class VALVARIACustomizeUnitEvent : CompositePresentationEvent<VALVARIACustomizeUnitEventArgs>
    {
    }

    public class VALVARIAGlobalUnitSetChangedEventArgs : EventArgs
    {
        /// <summary>
        /// IsSwitched and IsModified are separate flags, so one event can report a switch of unit
        /// set, a modification, or both.
        /// </summary>
        public VALVARIAGlobalUnitSetChangedEventArgs(string oldUnitSetName, string newUnitSetName, bool isSwitched, bool isModified)
        {
            OldUnitSetName = oldUnitSetName;
            NewUnitSetName = newUnitSetName;
            IsSwitched = isSwitched;
            IsModified = isModified;
        }

        public string OldUnitSetName { get; private set; }
        public string NewUnitSetName { get; private set; }
        public bool IsSwitched { get; private set; }
        public bool IsModified { get; private set; }
        /// <summary>
        /// Not taken by the constructor; the publisher sets it afterwards when the case matters.
        /// </summary>
        public Guid CaseId { get; set; }
    }

    public class VALVARIAGlobalUnitSetChangedEvent : CompositePresentationEvent<VALVARIAGlobalUnitSetChangedEventArgs>
    {
    }

    public enum VALVARIAPropertyCustomerizationType
    {
        CustomerAddingProperty,
        CustomerRemovingProperty
    }

    public class VALVARIAPropertyCustomizationEventArgs : EventArgs
    {
        /// <summary>
        /// Both members are fixed at construction; the customization type says whether the property
        /// was added or removed.
        /// </summary>
        public VALVARIAPropertyCustomizationEventArgs(Guid propertyId, VALVARIAPropertyCustomerizationType customizationType)
        {
            PropertyId = propertyId;
            CustomizationType = customizationType;
        }

        public Guid PropertyId { get; private set; }
        public VALVARIAPropertyCustomerizationType CustomizationType { get; private set; }
    }

    public class VALVARIAPropertyCustomizationEvent : CompositePresentationEvent<VALVARIAPropertyCustomizationEventArgs>
    {
    }
}
