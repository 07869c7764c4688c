// Other names this part's files use for one type: IValvaria*/VALVARIA* and older spellings, joined to the type's single definition.
global using IValvariaAssay = BelneLia.TorroRex.Infrastructure.IAfamAssay;
global using IValvariaCalculateAssay = BelneLia.TorroRex.Infrastructure.IAfamCalculateAssay;
global using IValvariaCutDescription = BelneLia.TorroRex.Infrastructure.IAfamCutDescription;
global using IValvariaPropertiesForCutsTable = BelneLia.TorroRex.Infrastructure.IAfamPropertiesForCutsTable;
global using IValvariaPropertyInstance = BelneLia.TorroRex.Infrastructure.IAfamPropertyInstance;
global using IValvariaPropertyValue = BelneLia.TorroRex.Infrastructure.IAfamPropertyValue;
global using ValvariaValueType = BelneLia.TorroRex.Infrastructure.AfamValueType;
global using ShiftMethod = BelneLia.TorroRex.Infrastructure.AfamShiftingMethod;
global using ShiftMethodEnum = BelneLia.TorroRex.Infrastructure.AfamShiftingMethod;
global using EAfamValueType = BelneLia.TorroRex.Infrastructure.AfamValueType;
global using enumAssayPropertyVType = BelneLia.TorroRex.Infrastructure.AfamValueType;
global using IAfamVariableType = BelneLia.TorroRex.Infrastructure.AfamValueType;
global using FeedType = BelneLia.TorroRex.Infrastructure.ValvariaOverwriteOptions;
