/*
 * Builds the candidate entries from which a device module is chosen for an ATV61 drive, its two
 * option-board slots and its encoder board. Each entry pairs a module id and the path of the
 * DeviceModuleToLoad attribute it targets with a TopologyConfiguration, a list of
 * TopologyParameter conditions that each hold an attribute path and the values accepted there.
 * Static tables supply the entries: driveTab holds a builder delegate per drive candidate, while
 * OptionBoardsTab, OptionBoardsTabATVIMC and EncoderBoardsTab hold type codes.
 * RegisterTopologyData appends everything to the inherited topologyModulesList, then runs
 * BeforeExecute to give the drive's IsStandardMode attribute a default when it is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using DD.SysDev.Architecture;
using DD.SysDev.Architecture.Driving;
using DD.SysDev.Bricks;
using DD.SysDev.System;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Valorizer;
using ParametersManager.ParametersData.Models;
using FilesManager.Files;
using ParametersManager.ParametersData.Values;

namespace ATV71SystemCommonServices.Topology
{
    /// <summary>
    /// Holds no instance state of its own; everything it registers goes into the inherited
    /// topologyModulesList. The drive, option-board and encoder sections are built independently,
    /// but the option-board and encoder attribute paths all nest under CFG#Drive_Temp, so renaming
    /// _Atv61DrivePathId moves every path in the class at once.
    /// </summary>
    internal class ATV61GetDevicesModulesToLoad:GetDevicesModulesToLoad
    {
        #region Constructor

        /// <summary>
        /// Only hands the owning device brick to the base constructor; no candidate is built here,
        /// since registration happens in RegisterTopologyData.
        /// </summary>
        public ATV61GetDevicesModulesToLoad(IDeviceBrick serviceOwner) : base(serviceOwner)
        {

        }

        #endregion

        #region Drive

        #region Paths

        // Drive
        private const string _Atv61DrivePathId                   = @"Drive";

        // Drive SDR topology
        private const string _TemporaryIdentificationParameterPath     = "MDL#Topology" + "|CFG#{0}_Temp" + "|PRM#{0}_Identification" + "|";
        /// <summary>
        /// The {0} placeholder occurs three times, so one Format argument fills all of them: with
        /// Drive the result is
        /// MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference. Only the
        /// common-family candidates check this attribute; every other drive family builds its own
        /// reference path inline.
        /// </summary>
        private const string _TemporaryReferenceAttributePath          = _TemporaryIdentificationParameterPath + "ATB#{0}_Reference";
        /// <summary>
        /// Formatted with Drive this gives ...|PRM#Drive_Identification|ATB#Drive_Version, the
        /// firmware version attribute that all seven condition builders (DriveVxx, DriveVHP,
        /// DriveWaterColled, DriveSize5A, DriveFusion, DriveS387, DriveRSX) use for their second
        /// condition.
        /// </summary>
        private const string _TemporaryVGPAttributePath                = _TemporaryIdentificationParameterPath + "ATB#{0}_Version";
        /// <summary>
        /// Formatted with Drive this gives ...|PRM#Drive_Identification|ATB#Drive_IsStandardMode,
        /// the attribute whose one-element YES or NO list separates each .Standard drive candidate
        /// from its plain twin.
        /// </summary>
        private const string _TemporaryStandarModeAttributePath        = _TemporaryIdentificationParameterPath + "ATB#{0}_IsStandardMode";
        /// <summary>
        /// Written by BeforeExecute whenever SwitchMode is anything but EXPERT_ONLY; it is the same
        /// text as the YES literal that every .Standard drive candidate requires, so the two must
        /// stay equal.
        /// </summary>
        private const string STANDARD_MODE = "YES";
        /// <summary>
        /// Written by BeforeExecute only when SwitchMode reads EXPERT_ONLY; it is the same text as
        /// the NO literal required by the plain drive candidates and by the default option-board
        /// entries.
        /// </summary>
        private const string EXPERT_MODE = "NO";

        // Drive SDR Path
        private static string _DriveAtv61_ReferencePath     = string.Format(CultureInfo.InvariantCulture, _TemporaryReferenceAttributePath,     _Atv61DrivePathId);
        /// <summary>
        /// These static fields are computed once, during type initialization, from constants only,
        /// so they are already set when any driveTab delegate runs later; InvariantCulture keeps
        /// the formatting independent of the machine's culture.
        /// </summary>
        private static string _DriveAtv61_VGPPath           = string.Format(CultureInfo.InvariantCulture, _TemporaryVGPAttributePath,           _Atv61DrivePathId);
        /// <summary>
        /// Used as the third condition path by every three-argument drive builder, including the
        /// family-specific ones that otherwise build their reference path inline.
        /// </summary>
        private static string _DriveAtv61_StandardModePath  = string.Format(CultureInfo.InvariantCulture, _TemporaryStandarModeAttributePath,   _Atv61DrivePathId);

        /// <summary>
        /// Each version constant becomes the single accepted value of the Drive_Version condition;
        /// the driveTab ids embed the same text, for example Atv61Dtm.Drive.V1.1IEXX is paired with
        /// DriveV11, which requires exactly V1.1IEXX.
        /// </summary>
        private const string Drive_V11_VERSION = "V1.1IEXX";
        private const string Drive_V12_VERSION = "V1.2IEXX";
        private const string Drive_V14_VERSION = "V1.4IEXX";
        private const string Drive_V15_VERSION = "V1.5IEXX";
        private const string Drive_V16_VERSION = "V1.6IEXX";
        private const string Drive_V18_VERSION = "V1.8IEXX";
        private const string Drive_V21_VERSION = "V2.1IEXX";
        /// <summary>
        /// The family suffix is part of the accepted value: DriveV23 and DriveV23_Standard both
        /// require exactly V2.3IEXX.Size5A, although the id of the standard candidate,
        /// Atv61Dtm.Drive.V2.3IEXX.Standard, drops the .Size5A part.
        /// </summary>
        private const string Drive_V23_VERSION = "V2.3IEXX.Size5A";
        private const string Drive_V58_VERSION = "V5.8IEXX";
        private const string Drive_V63_VERSION = "V6.3IEXX";
        private const string Drive_V66_VERSION = "V6.6IEXX";
        /// <summary>
        /// Used by DriveV19 and DriveV19_Standard; the accepted version is V1.7IEXX.VHP, registered
        /// under the ids Atv61Dtm.Drive.V1.7IEXX.VHP and Atv61Dtm.Drive.V1.7IEXX.Standard.
        /// </summary>
        private const string Drive_V19_VERSION = "V1.7IEXX.VHP";
        /// <summary>
        /// Used only by the two WC candidates, whose ids are Atv61Dtm.Drive.V2.5IEXX.WC and
        /// Atv61Dtm.Drive.V2.5IEXX.Standard.
        /// </summary>
        private const string Drive_V25_VERSION = "V2.5IEXX.WC";
        /// <summary>
        /// The S387 versions are combined only with DriveAtv61_S387_Reference through DriveS387,
        /// once with mode NO and once with mode YES for each version.
        /// </summary>
        private const string Drive_V15_S387_VERSION = "V1.5IEXX.S387";
        private const string Drive_V18_S387_VERSION = "V1.8IEXX.S387";
        private const string Drive_V21_S387_VERSION = "V2.1IEXX.S387";
        private const string Drive_V58_S387_VERSION = "V5.8IEXX.S387";
        private const string Drive_V66_S387_VERSION = "V6.6IEXX.S387";
        private const string DriveAtv61_IsStandardMode = "NO";
        private const string DriveAtv61_BasicMode = "YES";

        // Drive ModuleToLoad Paths
        private const string _DriveModuleToLoadAttributePath = "MDL#Topology" + "|CFG#System_Temp" + "|CFG#{0}_Temp" + "|ATB#DeviceModuleToLoad";

        #endregion

        #region Data structure

        /// <summary>
        /// Ties one topology id to the delegate that builds its condition list. Building driveTab
        /// stores the delegates without calling them; the conditions are produced only when
        /// RegisterDriveTopologyData invokes each one.
        /// </summary>
        private struct drivePair
        {
            /// <summary>
            /// Module id registered for this candidate; it is copied verbatim into the
            /// TopologyModule.
            /// </summary>
            public string topologyId;
            /// <summary>
            /// Builder invoked once per registration pass; each call returns a new condition list.
            /// </summary>
            public DriveConfiguration driveConfigurationMethod;

            /// <summary>
            /// Plain field copy; a default drivePair would carry a null id and a null delegate, and
            /// invoking that null delegate would throw NullReferenceException.
            /// </summary>
            public drivePair(string topologyId, DriveConfiguration driveConfigurationMethod)
            {
                this.topologyId = topologyId;
                this.driveConfigurationMethod = driveConfigurationMethod;
            }
            /// <summary>
            /// Parameterless builder returning the non-generic IEnumerable that the
            /// TopologyConfiguration constructor receives, which lets every static DriveVxx-style
            /// method serve as a target.
            /// </summary>
            public delegate IEnumerable DriveConfiguration();
        }

        /// <summary>
        /// Static initializers run in textual order and this array comes before the reference
        /// lists, so none of these delegates may be invoked during type initialization, or the
        /// lists would still be null; by the time RegisterDriveTopologyData calls them every list
        /// is set. Ids come in four groups: plain, .Standard, .S387 and .S387.Standard. In each
        /// plain and standard pair the reference list and version are the same and only the
        /// required IsStandardMode value differs.
        /// </summary>
        private static readonly drivePair[] driveTab =
        {
            new drivePair("Atv61Dtm.Drive.V1.1IEXX",        new drivePair.DriveConfiguration(DriveV11)),
            new drivePair("Atv61Dtm.Drive.V1.2IEXX",        new drivePair.DriveConfiguration(DriveV12)),
            new drivePair("Atv61Dtm.Drive.V1.4IEXX",        new drivePair.DriveConfiguration(DriveV14)),
            new drivePair("Atv61Dtm.Drive.V1.5IEXX",        new drivePair.DriveConfiguration(DriveV15)),
            new drivePair("Atv61Dtm.Drive.V1.6IEXX",        new drivePair.DriveConfiguration(DriveV16)),
            new drivePair("Atv61Dtm.Drive.V1.8IEXX",        new drivePair.DriveConfiguration(DriveV18)),
            new drivePair("Atv61Dtm.Drive.V2.1IEXX",        new drivePair.DriveConfiguration(DriveV21)),
            new drivePair("Atv61Dtm.Drive.V2.3IEXX.Size5A", new drivePair.DriveConfiguration(DriveV23)),
            new drivePair("Atv61Dtm.Drive.V1.7IEXX.VHP",    new drivePair.DriveConfiguration(DriveV19)),
            new drivePair("Atv61Dtm.Drive.V2.5IEXX.WC",     new drivePair.DriveConfiguration(DriveV25)),
            new drivePair("Atv61Dtm.Drive.V5.8IEXX",        new drivePair.DriveConfiguration(DriveV58)),
            new drivePair("Atv61Dtm.Drive.V6.3IEXX",        new drivePair.DriveConfiguration(DriveV63)),
            new drivePair("Atv61Dtm.Drive.V6.6IEXX",        new drivePair.DriveConfiguration(DriveV66)),

            new drivePair("Atv61Dtm.Drive.V1.1IEXX.Standard",      new drivePair.DriveConfiguration(DriveV11_Standard)),
            new drivePair("Atv61Dtm.Drive.V1.2IEXX.Standard",      new drivePair.DriveConfiguration(DriveV12_Standard)),
            new drivePair("Atv61Dtm.Drive.V1.4IEXX.Standard",      new drivePair.DriveConfiguration(DriveV14_Standard)),
            new drivePair("Atv61Dtm.Drive.V1.5IEXX.Standard",      new drivePair.DriveConfiguration(DriveV15_Standard)),
            new drivePair("Atv61Dtm.Drive.V1.6IEXX.Standard",      new drivePair.DriveConfiguration(DriveV16_Standard)),
            new drivePair("Atv61Dtm.Drive.V1.8IEXX.Standard",      new drivePair.DriveConfiguration(DriveV18_Standard)),
            new drivePair("Atv61Dtm.Drive.V2.1IEXX.Standard",      new drivePair.DriveConfiguration(DriveV21_Standard)),
            new drivePair("Atv61Dtm.Drive.V2.3IEXX.Standard",      new drivePair.DriveConfiguration(DriveV23_Standard)),
            new drivePair("Atv61Dtm.Drive.V5.8IEXX.Standard",      new drivePair.DriveConfiguration(DriveV58_Standard)),
            new drivePair("Atv61Dtm.Drive.V6.3IEXX.Standard",      new drivePair.DriveConfiguration(DriveV63_Standard)),
            new drivePair("Atv61Dtm.Drive.V6.6IEXX.Standard",      new drivePair.DriveConfiguration(DriveV66_Standard)),
            new drivePair("Atv61Dtm.Drive.V1.7IEXX.Standard",      new drivePair.DriveConfiguration(DriveV19_Standard)),
            new drivePair("Atv61Dtm.Drive.V2.5IEXX.Standard",      new drivePair.DriveConfiguration(DriveV25_Standard)),
            new drivePair("Atv61Dtm.Drive.V1.5IEXX.S387",      new drivePair.DriveConfiguration(DriveV15_S387)),
            new drivePair("Atv61Dtm.Drive.V1.8IEXX.S387",      new drivePair.DriveConfiguration(DriveV18_S387)),
            new drivePair("Atv61Dtm.Drive.V2.1IEXX.S387",      new drivePair.DriveConfiguration(DriveV21_S387)),
            new drivePair("Atv61Dtm.Drive.V5.8IEXX.S387",      new drivePair.DriveConfiguration(DriveV58_S387)),
            new drivePair("Atv61Dtm.Drive.V6.6IEXX.S387",      new drivePair.DriveConfiguration(DriveV66_S387)),
            new drivePair("Atv61Dtm.Drive.V1.5IEXX.S387.Standard",      new drivePair.DriveConfiguration(DriveV15_S387_Standard)),
            new drivePair("Atv61Dtm.Drive.V1.8IEXX.S387.Standard",      new drivePair.DriveConfiguration(DriveV18_S387_Standard)),
            new drivePair("Atv61Dtm.Drive.V2.1IEXX.S387.Standard",      new drivePair.DriveConfiguration(DriveV21_S387_Standard)),
            new drivePair("Atv61Dtm.Drive.V5.8IEXX.S387.Standard",      new drivePair.DriveConfiguration(DriveV58_S387_Standard)),
            new drivePair("Atv61Dtm.Drive.V6.6IEXX.S387.Standard",      new drivePair.DriveConfiguration(DriveV66_S387_Standard)),
        };

        /// <summary>
        /// Reference values for the common family, shared by DriveV11 through DriveV21 and their
        /// .Standard forms. Most entries end in '*', while the Y entries such as ATV61HU30Y do not;
        /// the strings are handed as they stand to TopologyParameter as the accepted values of the
        /// Drive_Reference condition.
        /// </summary>
        private static readonly List<string> DriveAtv61_Reference = new List<string>()
        {
            #region Common condition

            @"ATV61H075M3*",
            @"ATV61H075N4*",
            @"ATV61HC11N4*",
            @"ATV61HC13N4*",
            @"ATV61HC16N4*",
            @"ATV61HC22N4*",
            @"ATV61HC25N4*",
            @"ATV61HC31N4*",
            @"ATV61HC40N4*",
            @"ATV61HC50N4*",
            @"ATV61HC63N4*",
            @"ATV61HD11M3*",
            @"ATV61HD11N4*",
            @"ATV61HD15M3*",
            @"ATV61HD15N4*",
            @"ATV61HD18M3*",
            @"ATV61HD18N4*",
            @"ATV61HD22M3*",
            @"ATV61HD22N4*",
            @"ATV61HD30M3*",
            @"ATV61HD30N4*",
            @"ATV61HD37M3*",
            @"ATV61HD37N4*",
            @"ATV61HD45M3*",
            @"ATV61HD45N4*",
            @"ATV61HD55M3*",
            @"ATV61HD55N4*",
            @"ATV61HD75M3*",
            @"ATV61HD75N4*",
            @"ATV61HD90M3*",
            @"ATV61HD90N4*",
            @"ATV61HU15M3*",
            @"ATV61HU15N4*",
            @"ATV61HU22M3*",
            @"ATV61HU22N4*",
            @"ATV61HU30M3*",
            @"ATV61HU30N4*",
            @"ATV61HU40M3*",
            @"ATV61HU40N4*",
            @"ATV61HU55M3*",
            @"ATV61HU55N4*",
            @"ATV61HU75M3*",
            @"ATV61HU75N4*",
            @"ATV61K075M3*",
            @"ATV61K075N4*",
            @"ATV61KD11M3*",
            @"ATV61KD11N4*",
            @"ATV61KD15M3*",
            @"ATV61KD15N4*",
            @"ATV61KD18M3*",
            @"ATV61KD18N4*",
            @"ATV61KD22M3*",
            @"ATV61KD22N4*",
            @"ATV61KD30M3*",
            @"ATV61KD30N4*",
            @"ATV61KD37M3*",
            @"ATV61KD37N4*",
            @"ATV61KD45M3*",
            @"ATV61KD45N4*",
            @"ATV61KD55M3*",
            @"ATV61KD55N4*",
            @"ATV61KD75N4*",
            @"ATV61KD90N4*",
            @"ATV61KU15M3*",
            @"ATV61KU15N4*",
            @"ATV61KU22M3*",
            @"ATV61KU22N4*",
            @"ATV61KU30M3*",
            @"ATV61KU30N4*",
            @"ATV61KU40M3*",
            @"ATV61KU40N4*",
            @"ATV61KU55M3*",
            @"ATV61KU55N4*",
            @"ATV61KU75M3*",
            @"ATV61KU75N4*",
            @"ATV61W075N4*",
            @"ATV61WD11N4*",
            @"ATV61WD15N4*",
            @"ATV61WD18N4*",
            @"ATV61WD22N4*",
            @"ATV61WD30N4*",
            @"ATV61WD37N4*",
            @"ATV61WD45N4*",
            @"ATV61WD55N4*",
            @"ATV61WD75N4*",
            @"ATV61WD90N4*",
            @"ATV61WU15N4*",
            @"ATV61WU22N4*",
            @"ATV61WU30N4*",
            @"ATV61WU40N4*",
            @"ATV61WU55N4*",
            @"ATV61WU75N4*",
            @"ATV61HU30Y",
            @"ATV61HU40Y",
            @"ATV61HU55Y",
            @"ATV61HU75Y",
            @"ATV61HD11Y",
            @"ATV61HD15Y",
            @"ATV61HD18Y",
            @"ATV61HD22Y",
            @"ATV61HD30Y",
            @"ATV61HD37Y",
            @"ATV61HD45Y",
            @"ATV61HD55Y",
            @"ATV61HD75Y",
            @"ATV61HD90Y",
            @"ATV61HC11Y",
            @"ATV61HC13Y",
            @"ATV61HC16Y",
            @"ATV61HC20Y",
            @"ATV61HC25Y",
            @"ATV61HC31Y",
            @"ATV61HC40Y",
            @"ATV61HC50Y",
            @"ATV61HC63Y",
            @"ATV61HC80Y",
            #endregion
        };

        //Size5A
        private static readonly List<string> DriveAtv61_Size5A_Reference = new List<string>()
        {
            @"ATV61HU22S6X",
            @"ATV61HU30S6X",
            @"ATV61HU40S6X",
            @"ATV61HU55S6X",
            @"ATV61HU75S6X"
        };

        //Fusion
        private static readonly List<string> DriveAtv61_Fusion_Reference = new List<string>()
        {
            @"ATV61EC63N4*",
            @"ATV61EC63N4*E*",
            @"ATV61EC71N4*",
            @"ATV61EC71N4*E*",
            @"ATV61EC80Y*",
            @"ATV61EC80Y*E*",
            @"ATV61EC90N4*",
            @"ATV61EC90N4*E*",
            @"ATV61EM10Y*",
            @"ATV61EM10Y*E*",
            @"ATV61EM11N4*",
            @"ATV61EM11N4*E*",
            @"ATV61EM12Y*",
            @"ATV61EM12Y*E*",
            @"ATV61EM13N4*",
            @"ATV61EM13N4*E*",
            @"ATV61EM14N4*",
            @"ATV61EM14N4*E*",
            @"ATV61EM15Y*",
            @"ATV61EM15Y*E*",
            @"ATV61EM18Y*",
            @"ATV61EM18Y*E*",
            @"ATV61EM21Y*",
            @"ATV61EM21Y*E*",
            @"ATV61EM24Y*",
            @"ATV61EM24Y*E*",

            @"ATV61H075M3*",
            @"ATV61H075N4*",
            @"ATV61HC11N4*",
            @"ATV61HC11Y",
            @"ATV61HC13N4*",
            @"ATV61HC13Y",
            @"ATV61HC16N4*",
            @"ATV61HC16Y",
            @"ATV61HC20Y",
            @"ATV61HC22N4*",
            @"ATV61HC25N4*",
            @"ATV61HC25Y",
            @"ATV61HC31N4*",
            @"ATV61HC31Y",
            @"ATV61HC40N4*",
            @"ATV61HC40Y",
            @"ATV61HC50N4*",
            @"ATV61HC50Y",
            @"ATV61HC63N4*",
            @"ATV61HC63Y",
            @"ATV61HC80Y",
            @"ATV61HD11M3*",
            @"ATV61HD11N4*",
            @"ATV61HD11Y",
            @"ATV61HD15M3*",
            @"ATV61HD15N4*",
            @"ATV61HD15Y",
            @"ATV61HD18M3*",
            @"ATV61HD18N4*",
            @"ATV61HD18Y",
            @"ATV61HD22M3*",
            @"ATV61HD22N4*",
            @"ATV61HD22Y",
            @"ATV61HD30M3*",
            @"ATV61HD30N4*",
            @"ATV61HD30Y",
            @"ATV61HD37M3*",
            @"ATV61HD37N4*",
            @"ATV61HD37Y",
            @"ATV61HD45M3*",
            @"ATV61HD45N4*",
            @"ATV61HD45Y",
            @"ATV61HD55M3*",
            @"ATV61HD55N4*",
            @"ATV61HD55Y",
            @"ATV61HD75M3*",
            @"ATV61HD75N4*",
            @"ATV61HD75Y",
            @"ATV61HD90M3*",
            @"ATV61HD90N4*",
            @"ATV61HD90Y",
            @"ATV61HU15M3*",
            @"ATV61HU15N4*",
            @"ATV61HU22M3*",
            @"ATV61HU22N4*",
            @"ATV61HU22S6X",
            @"ATV61HU30M3*",
            @"ATV61HU30N4*",
            @"ATV61HU30S6X",
            @"ATV61HU30Y",
            @"ATV61HU40M3*",
            @"ATV61HU40N4*",
            @"ATV61HU40S6X",
            @"ATV61HU40Y",
            @"ATV61HU55M3*",
            @"ATV61HU55N4*",
            @"ATV61HU55S6X",
            @"ATV61HU55Y",
            @"ATV61HU75M3*",
            @"ATV61HU75N4*",
            @"ATV61HU75S6X",
            @"ATV61HU75Y",
            @"ATV61K075M3*",
            @"ATV61K075N4*",
            @"ATV61KD11M3*",
            @"ATV61KD11N4*",
            @"ATV61KD15M3*",
            @"ATV61KD15N4*",
            @"ATV61KD18M3*",
            @"ATV61KD18N4*",
            @"ATV61KD22M3*",
            @"ATV61KD22N4*",
            @"ATV61KD30M3*",
            @"ATV61KD30N4*",
            @"ATV61KD37M3*",
            @"ATV61KD37N4*",
            @"ATV61KD45M3*",
            @"ATV61KD45N4*",
            @"ATV61KD55M3*",
            @"ATV61KD55N4*",
            @"ATV61KD75N4*",
            @"ATV61KD90N4*",
            @"ATV61KU15M3*",
            @"ATV61KU15N4*",
            @"ATV61KU22M3*",
            @"ATV61KU22N4*",
            @"ATV61KU30M3*",
            @"ATV61KU30N4*",
            @"ATV61KU40M3*",
            @"ATV61KU40N4*",
            @"ATV61KU55M3*",
            @"ATV61KU55N4*",
            @"ATV61KU75M3*",
            @"ATV61KU75N4*",

            @"ATV61QC11N4*",
            @"ATV61QC13N4*",
            @"ATV61QC13Y",
            @"ATV61QC16N4*",
            @"ATV61QC16Y",
            @"ATV61QC20N4*",
            @"ATV61QC20Y",
            @"ATV61QC25N4*",
            @"ATV61QC25Y",
            @"ATV61QC31N4*",
            @"ATV61QC31Y",
            @"ATV61QC40N4*",
            @"ATV61QC40Y",
            @"ATV61QC50N4*",
            @"ATV61QC50Y",
            @"ATV61QC63N4*",
            @"ATV61QC63Y",
            @"ATV61QC80Y",
            @"ATV61W075N4*",
            @"ATV61WD11N4*",
            @"ATV61WD15N4*",
            @"ATV61WD18N4*",
            @"ATV61WD22N4*",
            @"ATV61WD30N4*",
            @"ATV61WD37N4*",
            @"ATV61WD45N4*",
            @"ATV61WD55N4*",
            @"ATV61WD75N4*",
            @"ATV61WD90N4*",
            @"ATV61WU15N4*",
            @"ATV61WU22N4*",
            @"ATV61WU30N4*",
            @"ATV61WU40N4*",
            @"ATV61WU55N4*",
            @"ATV61WU75N4*"
        };

        //RSX
        private static readonly List<string> DriveAtv61_RSX_Reference = new List<string>()
        {
            @"ATV61EC63N4*",
            @"ATV61EC63N4*E*",
            @"ATV61EC71N4*",
            @"ATV61EC71N4*E*",
            @"ATV61EC80Y*",
            @"ATV61EC80Y*E*",
            @"ATV61EC90N4*",
            @"ATV61EC90N4*E*",
            @"ATV61EM10Y*",
            @"ATV61EM10Y*E*",
            @"ATV61EM11N4*",
            @"ATV61EM11N4*E*",
            @"ATV61EM12Y*",
            @"ATV61EM12Y*E*",
            @"ATV61EM13N4*",
            @"ATV61EM13N4*E*",
            @"ATV61EM14N4*",
            @"ATV61EM14N4*E*",
            @"ATV61EM15Y*",
            @"ATV61EM15Y*E*",
            @"ATV61EM18Y*",
            @"ATV61EM18Y*E*",
            @"ATV61EM21Y*",
            @"ATV61EM21Y*E*",
            @"ATV61EM24Y*",
            @"ATV61EM24Y*E*",

            @"ATV61H075M3*",
            @"ATV61H075N4*",
            @"ATV61HC11N4*",
            @"ATV61HC11Y",
            @"ATV61HC13N4*",
            @"ATV61HC13Y",
            @"ATV61HC16N4*",
            @"ATV61HC16Y",
            @"ATV61HC20Y",
            @"ATV61HC22N4*",
            @"ATV61HC25N4*",
            @"ATV61HC25Y",
            @"ATV61HC31N4*",
            @"ATV61HC31Y",
            @"ATV61HC40N4*",
            @"ATV61HC40Y",
            @"ATV61HC50N4*",
            @"ATV61HC50Y",
            @"ATV61HC63N4*",
            @"ATV61HC63Y",
            @"ATV61HC80Y",
            @"ATV61HD11M3*",
            @"ATV61HD11N4*",
            @"ATV61HD11Y",
            @"ATV61HD15M3*",
            @"ATV61HD15N4*",
            @"ATV61HD15Y",
            @"ATV61HD18M3*",
            @"ATV61HD18N4*",
            @"ATV61HD18Y",
            @"ATV61HD22M3*",
            @"ATV61HD22N4*",
            @"ATV61HD22Y",
            @"ATV61HD30M3*",
            @"ATV61HD30N4*",
            @"ATV61HD30Y",
            @"ATV61HD37M3*",
            @"ATV61HD37N4*",
            @"ATV61HD37Y",
            @"ATV61HD45M3*",
            @"ATV61HD45N4*",
            @"ATV61HD45Y",
            @"ATV61HD55M3*",
            @"ATV61HD55N4*",
            @"ATV61HD55Y",
            @"ATV61HD75M3*",
            @"ATV61HD75N4*",
            @"ATV61HD75Y",
            @"ATV61HD90M3*",
            @"ATV61HD90N4*",
            @"ATV61HD90Y",
            @"ATV61HU15M3*",
            @"ATV61HU15N4*",
            @"ATV61HU22M3*",
            @"ATV61HU22N4*",
            @"ATV61HU22S6X",
            @"ATV61HU30M3*",
            @"ATV61HU30N4*",
            @"ATV61HU30S6X",
            @"ATV61HU30Y",
            @"ATV61HU40M3*",
            @"ATV61HU40N4*",
            @"ATV61HU40S6X",
            @"ATV61HU40Y",
            @"ATV61HU55M3*",
            @"ATV61HU55N4*",
            @"ATV61HU55S6X",
            @"ATV61HU55Y",
            @"ATV61HU75M3*",
            @"ATV61HU75N4*",
            @"ATV61HU75S6X",
            @"ATV61HU75Y",
            @"ATV61K075M3*",
            @"ATV61K075N4*",
            @"ATV61KD11M3*",
            @"ATV61KD11N4*",
            @"ATV61KD15M3*",
            @"ATV61KD15N4*",
            @"ATV61KD18M3*",
            @"ATV61KD18N4*",
            @"ATV61KD22M3*",
            @"ATV61KD22N4*",
            @"ATV61KD30M3*",
            @"ATV61KD30N4*",
            @"ATV61KD37M3*",
            @"ATV61KD37N4*",
            @"ATV61KD45M3*",
            @"ATV61KD45N4*",
            @"ATV61KD55M3*",
            @"ATV61KD55N4*",
            @"ATV61KD75N4*",
            @"ATV61KD90N4*",
            @"ATV61KU15M3*",
            @"ATV61KU15N4*",
            @"ATV61KU22M3*",
            @"ATV61KU22N4*",
            @"ATV61KU30M3*",
            @"ATV61KU30N4*",
            @"ATV61KU40M3*",
            @"ATV61KU40N4*",
            @"ATV61KU55M3*",
            @"ATV61KU55N4*",
            @"ATV61KU75M3*",
            @"ATV61KU75N4*",

            @"ATV61QC11N4*",
            @"ATV61QC13N4*",
            @"ATV61QC13Y",
            @"ATV61QC16N4*",
            @"ATV61QC16Y",
            @"ATV61QC20N4*",
            @"ATV61QC20Y",
            @"ATV61QC25N4*",
            @"ATV61QC25Y",
            @"ATV61QC31N4*",
            @"ATV61QC31Y",
            @"ATV61QC40N4*",
            @"ATV61QC40Y",
            @"ATV61QC50N4*",
            @"ATV61QC50Y",
            @"ATV61QC63N4*",
            @"ATV61QC63Y",
            @"ATV61QC80Y",
            @"ATV61W075N4*",
            @"ATV61WD11N4*",
            @"ATV61WD15N4*",
            @"ATV61WD18N4*",
            @"ATV61WD22N4*",
            @"ATV61WD30N4*",
            @"ATV61WD37N4*",
            @"ATV61WD45N4*",
            @"ATV61WD55N4*",
            @"ATV61WD75N4*",
            @"ATV61WD90N4*",
            @"ATV61WU15N4*",
            @"ATV61WU22N4*",
            @"ATV61WU30N4*",
            @"ATV61WU40N4*",
            @"ATV61WU55N4*",
            @"ATV61WU75N4*"
        };

        //VHP
        private static readonly List<string> DriveAtv61_VHP_Reference = new List<string>()
        {
           @"ATV61EC80Y*",
           @"ATV61EM10Y*",
           @"ATV61EM12Y*",
           @"ATV61EM15Y*",
           @"ATV61EM18Y*",
           @"ATV61EM21Y*",
           @"ATV61EM24Y*",
           @"ATV61EC63N4*",
           @"ATV61EC71N4*",
           @"ATV61EC90N4*",
           @"ATV61EM11N4*",
           @"ATV61EM13N4*",
           @"ATV61EM14N4*",
           @"ATV61HC71N4*",    
           @"ATV61HC90N4*",    
           @"ATV61HM11N4*",    
           @"ATV61HM13N4*",    
           @"ATV61HM14N4*",    
        };

        //WC
        private static readonly List<string> DriveAtv61_WC_Reference = new List<string>()
        {
            @"ATV61QC13Y",
            @"ATV61QC16Y",
            @"ATV61QC20Y",
            @"ATV61QC25Y",
            @"ATV61QC31Y",
            @"ATV61QC40Y",
            @"ATV61QC50Y",
            @"ATV61QC63Y",
            @"ATV61QC80Y",
            @"ATV61QC11N4*",
            @"ATV61QC13N4*",
            @"ATV61QC16N4*",
            @"ATV61QC20N4*",
            @"ATV61QC25N4*",
            @"ATV61QC31N4*",
            @"ATV61QC40N4*",
            @"ATV61QC50N4*",
            @"ATV61QC63N4*"
        };

        //S387
        private static readonly List<string> DriveAtv61_S387_Reference = new List<string>()
        {
            @"ATV61HC11N4D387",
            @"ATV61HC13N4D387",
            @"ATV61HD90N4D387",
            @"ATV61HC16N4D387",
            @"ATV61HC22N4D387",
            @"ATV61HC25N4D387",
            @"ATV61HC31N4D387",
            @"ATV61HC40N4D387",
            @"ATV61HC50N4D387",
            @"ATV61HC63N4D387",
            @"ATV61HC13Y387",
            @"ATV61HC16Y387",
            @"ATV61HC20Y387",
            @"ATV61HC25Y387",
            @"ATV61HC31Y387",
            @"ATV61HC40Y387",
            @"ATV61HC50Y387",
            @"ATV61HC63Y387",
            @"ATV61HC80Y387",
        };

        #endregion

        #region Service methods

        /// <summary>
        /// The call order fixes the order of topologyModulesList: the drive, then OptionBoardsTab
        /// for slot 1 and slot 2, then the IMC table for slot 1 and slot 2, then the encoder board.
        /// Each slot gets both full tables, so every option-board id is added twice, once under
        /// each slot's DeviceModuleToLoad path.
        /// </summary>
        protected override void RegisterTopologyData()
        {
            // Adds one module per driveTab entry, each built by invoking its delegate.
            this.RegisterDriveTopologyData();
            // Slot ids are passed as the bare digit; the RsxOB prefix is applied inside.
            this.RegisterOptionBoardTopologyData(_OptionBoardSlot1Id);
            this.RegisterOptionBoardTopologyData(_OptionBoardSlot2Id);
            // IMC boards share the slot's DeviceModuleToLoad path with the ordinary option boards
            // and are told apart by the ATVIMC_TYPE attribute rather than the card type.
            this.RegisterOptionBoardATVIMCTopologyData(_OptionBoardSlot1Id);
            this.RegisterOptionBoardATVIMCTopologyData(_OptionBoardSlot2Id);
            // Takes no slot argument, because the encoder board has a single fixed location,
            // RsxEB.
            this.RegisterEncoderBoardTopologyData();
            // Sets the default standard mode right after registration. The bool that BeforeExecute
            // returns is discarded, so a false from base.BeforeExecute does not undo or stop the
            // registration already done.
            this.BeforeExecute();
        }

        /// <summary>
        /// Writes a default into Drive_IsStandardMode only while it is empty, so an existing value
        /// is kept and a second call leaves the first result in place. Example: with SwitchMode
        /// EXPERT_ONLY and an empty attribute the result is NO; with any other SwitchMode,
        /// including an empty one, it is YES. With a null systemDevice, or either attribute
        /// missing, nothing is written, and base.BeforeExecute runs in every case.
        /// </summary>
        public override bool BeforeExecute()
        {
            if (systemDevice != null)
            {
                // The cast throws InvalidCastException if systemDevice is not a DeviceBrick.
                // SwitchMode is read through ExtraDataParametersManager, while the mode attribute
                // lives in ParametersManager.
                IAttribute switchModeAttribute = ((DeviceBrick)this.systemDevice).ExtraDataParametersManager.GetAttribute("MDL#Environment"+"|"+"CFG#States"+"|"+"CFG#ApplicativeStates"+"|"+"ATB#SwitchMode");
                // This path places Drive_Temp under CFG#System_Temp, the same nesting used by the
                // drive's DeviceModuleToLoad path.
                IAttribute attributePath = ((DeviceBrick)this.systemDevice).ParametersManager.GetAttribute("MDL#Topology" + "|" + "CFG#System_Temp" + "|" + "CFG#Drive_Temp" + "|" + "PRM#Drive_Identification" + "|" + "ATB#Drive_IsStandardMode");
                // If either lookup returns null, the whole default step is skipped and control
                // goes straight to the base call.
                if (switchModeAttribute != null && attributePath != null)
                {
                    // Only an exact empty string counts as unset; any other text is kept as it is,
                    // including a value other than YES or NO, and a null from AsString also fails
                    // this test.
                    if (attributePath.AsString() == string.Empty)
                    {
                        // An ordinal, case-sensitive equality check: Expert_Only or a value with
                        // extra spaces does not select expert mode and falls through to YES.
                        if (switchModeAttribute.AsString() == "EXPERT_ONLY")
                        {
                            // Writes NO, the value required by the plain drive candidates, with
                            // this instance passed as the source of the change.
                            attributePath.ChangeFrom(this, EXPERT_MODE);
                        }
                        else
                        {
                            // Any SwitchMode other than EXPERT_ONLY writes YES, the value required
                            // by the .Standard drive candidates.
                            attributePath.ChangeFrom(this, STANDARD_MODE);
                        }
                    }
                }
            }
            // Reached on every path, whether or not a default was written.
            return base.BeforeExecute();
        }

        #endregion

        #region Topology methods

        /// <summary>
        /// All drive candidates share a single target path,
        /// MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|ATB#DeviceModuleToLoad, and differ only in
        /// id and conditions.
        /// </summary>
        private void RegisterDriveTopologyData()
        {
            // Register drive datas (reference and VGP + config to call)
            string driveModuleToLoadPath = string.Format(CultureInfo.InvariantCulture, _DriveModuleToLoadAttributePath, _Atv61DrivePathId);
            // Candidates are added in driveTab order, so reordering that array reorders
            // topologyModulesList. Each delegate runs here, and the list it returns is wrapped in
            // a new TopologyConfiguration.
            foreach (drivePair candidate in driveTab)
                this.topologyModulesList.Add(new TopologyModule(candidate.topologyId, driveModuleToLoadPath, new TopologyConfiguration(candidate.driveConfigurationMethod())));
        }

        #region Drive configurations

        #region Common AtV61

        /// <summary>
        /// Common-family expert candidate: the reference must be in DriveAtv61_Reference, the
        /// version exactly V1.1IEXX and IsStandardMode exactly NO. DriveV12 to DriveV21 repeat this
        /// shape with their own version constant.
        /// </summary>
        private static IEnumerable DriveV11()
        {
            // The shared static list itself is passed on, not a copy, so every common-family
            // candidate refers to the same list instance.
            List<string> localDriveAtv61_Reference = DriveAtv61_Reference;
            // Each call creates its own one-element version list, so no two candidates share a
            // version list.
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V11_VERSION };
            // The literal NO has to match EXPERT_MODE; if the two drift apart, these candidates no
            // longer match the value BeforeExecute writes.
            List<string> localDriveAtv61_standardMode = new List<string> { "NO" };
            // The three-argument overload adds the reference, version and mode conditions in that
            // order.
            return DriveVxx(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        /// <summary>
        /// Same as DriveV11 except that the accepted version is V1.2IEXX.
        /// </summary>
        private static IEnumerable DriveV12()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V12_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "NO" };
            return DriveVxx(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        /// <summary>
        /// Same as DriveV11 except that the accepted version is V1.4IEXX.
        /// </summary>
        private static IEnumerable DriveV14()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V14_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "NO" };
            return DriveVxx(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        /// <summary>
        /// Same as DriveV11 except that the accepted version is V1.5IEXX; the S387 candidate for
        /// the same firmware uses a different version string and a different reference list.
        /// </summary>
        private static IEnumerable DriveV15()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V15_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "NO" };
            return DriveVxx(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        private static IEnumerable DriveV16()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V16_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "NO" };
            return DriveVxx(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        /// <summary>
        /// Same as DriveV11 except that the accepted version is V1.8IEXX.
        /// </summary>
        private static IEnumerable DriveV18()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V18_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "NO" };
            return DriveVxx(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        /// <summary>
        /// Same as DriveV11 except that the accepted version is V2.1IEXX.
        /// </summary>
        private static IEnumerable DriveV21()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V21_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "NO" };
            return DriveVxx(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        #endregion

        #region Size5A

        /// <summary>
        /// Size5A candidate: the references come from DriveAtv61_Size5A_Reference and are checked
        /// through DriveSize5A against ATB#Drive_Reference_Size5A instead of the common
        /// Drive_Reference attribute.
        /// </summary>
        private static IEnumerable DriveV23()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_Size5A_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V23_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "NO" };
            return DriveSize5A(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        #endregion Size5A

        #region VHP

        /// <summary>
        /// VHP candidate: the references are checked through DriveVHP against
        /// ATB#Drive_Reference_VHP, and the version has to be exactly V1.7IEXX.VHP.
        /// </summary>
        private static IEnumerable DriveV19()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_VHP_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V19_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "NO" };
            return DriveVHP(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        #endregion VHP

        #region WC

        /// <summary>
        /// WC candidate: the references from DriveAtv61_WC_Reference are checked through
        /// DriveWaterColled against ATB#Drive_Reference_WC, with version V2.5IEXX.WC.
        /// </summary>
        private static IEnumerable DriveV25()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_WC_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V25_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "NO" };
            return DriveWaterColled(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        #endregion WC

        #region Fusion

        /// <summary>
        /// Fusion candidate: the references from DriveAtv61_Fusion_Reference are checked against
        /// ATB#Drive_Reference_Fusion, with version V5.8IEXX.
        /// </summary>
        private static IEnumerable DriveV58()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_Fusion_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V58_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "NO" };
            return DriveFusion(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        #endregion Fusion

        #region RSX

        /// <summary>
        /// RSX candidate for version V6.3IEXX, checked through DriveRSX against
        /// ATB#Drive_Reference_RSX.
        /// </summary>
        private static IEnumerable DriveV63()
        {
            // DriveAtv61_RSX_Reference lists the same reference strings as the Fusion list but is
            // a separate instance, so editing one list leaves the other unchanged.
            List<string> localDriveAtv61_Reference = DriveAtv61_RSX_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V63_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "NO" };
            return DriveRSX(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        /// <summary>
        /// Shares both the reference list and the reference attribute with DriveV63; the only
        /// difference is the version, V6.6IEXX instead of V6.3IEXX.
        /// </summary>
        private static IEnumerable DriveV66()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_RSX_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V66_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "NO" };
            return DriveRSX(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        #endregion RSX

        #region Standard Mode Version

        /// <summary>
        /// Twin of DriveV11 that differs only in the required mode value, YES here against NO
        /// there; it is registered under the .Standard id.
        /// </summary>
        private static IEnumerable DriveV11_Standard()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V11_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "YES" };
            return DriveVxx(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        /// <summary>
        /// Twin of DriveV12 with the mode condition YES.
        /// </summary>
        private static IEnumerable DriveV12_Standard()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V12_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "YES" };
            return DriveVxx(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        private static IEnumerable DriveV14_Standard()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V14_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "YES" };
            return DriveVxx(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        /// <summary>
        /// Twin of DriveV15 with the mode condition YES.
        /// </summary>
        private static IEnumerable DriveV15_Standard()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V15_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "YES" };
            return DriveVxx(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        private static IEnumerable DriveV16_Standard()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V16_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "YES" };
            return DriveVxx(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        private static IEnumerable DriveV18_Standard()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V18_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "YES" };
            return DriveVxx(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        /// <summary>
        /// Twin of DriveV21 with the mode condition YES.
        /// </summary>
        private static IEnumerable DriveV21_Standard()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V21_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "YES" };
            return DriveVxx(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        /// <summary>
        /// Registered as Atv61Dtm.Drive.V2.3IEXX.Standard, without .Size5A in the id, yet it still
        /// requires version V2.3IEXX.Size5A and uses the Size5A reference attribute.
        /// </summary>
        private static IEnumerable DriveV23_Standard()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_Size5A_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V23_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "YES" };
            return DriveSize5A(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        /// <summary>
        /// Twin of DriveV58 with the mode condition YES; it still uses the Fusion reference
        /// attribute.
        /// </summary>
        private static IEnumerable DriveV58_Standard()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_Fusion_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V58_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "YES" };
            return DriveFusion(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        /// <summary>
        /// Twin of DriveV63 with the mode condition YES.
        /// </summary>
        private static IEnumerable DriveV63_Standard()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_RSX_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V63_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "YES" };
            return DriveRSX(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        /// <summary>
        /// Twin of DriveV66 with the mode condition YES; it shares the RSX list with
        /// DriveV63_Standard.
        /// </summary>
        private static IEnumerable DriveV66_Standard()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_RSX_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V66_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "YES" };
            return DriveRSX(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        /// <summary>
        /// Registered as Atv61Dtm.Drive.V1.7IEXX.Standard; the version it requires keeps the .VHP
        /// suffix and the reference is checked on ATB#Drive_Reference_VHP.
        /// </summary>
        private static IEnumerable DriveV19_Standard()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_VHP_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V19_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "YES" };
            return DriveVHP(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        /// <summary>
        /// Registered as Atv61Dtm.Drive.V2.5IEXX.Standard; it requires version V2.5IEXX.WC and
        /// checks ATB#Drive_Reference_WC.
        /// </summary>
        private static IEnumerable DriveV25_Standard()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_WC_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V25_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "YES" };
            return DriveWaterColled(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        #endregion Standard

        #region S387

        /// <summary>
        /// S387 candidate: the references from DriveAtv61_S387_Reference are checked through
        /// DriveS387 against ATB#Drive_Reference_S387, with version V1.5IEXX.S387 and mode NO.
        /// </summary>
        private static IEnumerable DriveV15_S387()
        {
            // Unlike the other reference lists, none of the S387 entries contains '*'; each is a
            // complete reference ending in 387.
            List<string> localDriveAtv61_Reference = DriveAtv61_S387_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V15_S387_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "NO" };
            return DriveS387(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        /// <summary>
        /// Same as DriveV15_S387 except that the accepted version is V1.8IEXX.S387.
        /// </summary>
        private static IEnumerable DriveV18_S387()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_S387_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V18_S387_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "NO" };
            return DriveS387(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        /// <summary>
        /// Same as DriveV15_S387 except that the accepted version is V2.1IEXX.S387.
        /// </summary>
        private static IEnumerable DriveV21_S387()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_S387_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V21_S387_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "NO" };
            return DriveS387(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        /// <summary>
        /// Same as DriveV15_S387 except that the accepted version is V5.8IEXX.S387.
        /// </summary>
        private static IEnumerable DriveV58_S387()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_S387_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V58_S387_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "NO" };
            return DriveS387(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        /// <summary>
        /// Builds the candidate for the 6.6 S387 firmware, registered in driveTab.
        /// </summary>
        private static IEnumerable DriveV66_S387()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_S387_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V66_S387_VERSION };
            // The mode is NO, so this entry pairs with DriveV66_S387_Standard, which differs only
            // in requiring YES.
            List<string> localDriveAtv61_standardMode = new List<string> { "NO" };
            return DriveS387(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        /// <summary>
        /// Twin of DriveV15_S387 that requires YES, registered under the .S387.Standard id.
        /// </summary>
        private static IEnumerable DriveV15_S387_Standard()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_S387_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V15_S387_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "YES" };
            return DriveS387(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        /// <summary>
        /// Twin of DriveV18_S387 that requires YES.
        /// </summary>
        private static IEnumerable DriveV18_S387_Standard()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_S387_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V18_S387_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "YES" };
            return DriveS387(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        /// <summary>
        /// Twin of DriveV21_S387 that requires YES.
        /// </summary>
        private static IEnumerable DriveV21_S387_Standard()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_S387_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V21_S387_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "YES" };
            return DriveS387(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        /// <summary>
        /// Twin of DriveV58_S387 that requires YES.
        /// </summary>
        private static IEnumerable DriveV58_S387_Standard()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_S387_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V58_S387_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "YES" };
            return DriveS387(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        /// <summary>
        /// Twin of DriveV66_S387 that requires YES.
        /// </summary>
        private static IEnumerable DriveV66_S387_Standard()
        {
            List<string> localDriveAtv61_Reference = DriveAtv61_S387_Reference;
            List<string> localDriveAtv61_VGP = new List<string> { Drive_V66_S387_VERSION };
            List<string> localDriveAtv61_standardMode = new List<string> { "YES" };
            return DriveS387(localDriveAtv61_Reference, localDriveAtv61_VGP, localDriveAtv61_standardMode);
        }

        #endregion S387

        #endregion

        #region Method to manage a new drive configuration, add the condition on the drive reference and the VGP

        /// <summary>
        /// Two-argument form: builds only the reference and version conditions on the common
        /// Drive_Reference and Drive_Version paths, with no IsStandardMode condition, so a
        /// candidate built from it places no requirement on the mode.
        /// </summary>
        private static IEnumerable DriveVxx(List<string> localDriveAtv61_Reference, List<string> localDriveAtv61_firmwareVersion)
        {
            List<TopologyParameter> parameters = new List<TopologyParameter>();
            parameters.Add(new TopologyParameter(_DriveAtv61_ReferencePath, localDriveAtv61_Reference));
            parameters.Add(new TopologyParameter(_DriveAtv61_VGPPath, localDriveAtv61_firmwareVersion));
            return parameters;
        }

        /// <summary>
        /// Builds a new list per call with three conditions in a fixed order (reference, version,
        /// mode), each holding a path and the list of accepted values as received.
        /// </summary>
        private static IEnumerable DriveVxx(List<string> localDriveAtv61_Reference, List<string> localDriveAtv61_VGP, List<string> localDriveAtv61_standardMode)
        {
            List<TopologyParameter> parameters = new List<TopologyParameter>();
            parameters.Add(new TopologyParameter(_DriveAtv61_ReferencePath, localDriveAtv61_Reference));
            parameters.Add(new TopologyParameter(_DriveAtv61_VGPPath, localDriveAtv61_VGP));
            parameters.Add(new TopologyParameter(_DriveAtv61_StandardModePath, localDriveAtv61_standardMode));
            return parameters;
        }

        /// <summary>
        /// Differs from the three-argument DriveVxx only in the reference path, which is built
        /// inline as MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference_VHP;
        /// the version and mode use the shared static paths.
        /// </summary>
        private static IEnumerable DriveVHP(List<string> localDriveAtv61_Reference, List<string> localDriveAtv61_VGP, List<string> localDriveAtv61_standardMode)
        {
            List<TopologyParameter> parameters = new List<TopologyParameter>();
            string sdrReferencePath = "MDL#Topology" + "|" + "CFG#Drive_Temp" + "|" + "PRM#Drive_Identification" + "|" + "ATB#Drive_Reference_VHP";
            parameters.Add(new TopologyParameter(sdrReferencePath, localDriveAtv61_Reference));
            parameters.Add(new TopologyParameter(_DriveAtv61_VGPPath, localDriveAtv61_VGP));
            parameters.Add(new TopologyParameter(_DriveAtv61_StandardModePath, localDriveAtv61_standardMode));
            return parameters;
        }

        /// <summary>
        /// Same three-condition layout, with the reference checked on ATB#Drive_Reference_WC.
        /// </summary>
        private static IEnumerable DriveWaterColled(List<string> localDriveAtv61_Reference, List<string> localDriveAtv61_VGP, List<string> localDriveAtv61_standardMode)
        {
            List<TopologyParameter> parameters = new List<TopologyParameter>();
            string sdrReferencePath = "MDL#Topology" + "|" + "CFG#Drive_Temp" + "|" + "PRM#Drive_Identification" + "|" + "ATB#Drive_Reference_WC";
            parameters.Add(new TopologyParameter(sdrReferencePath, localDriveAtv61_Reference));
            parameters.Add(new TopologyParameter(_DriveAtv61_VGPPath, localDriveAtv61_VGP));
            parameters.Add(new TopologyParameter(_DriveAtv61_StandardModePath, localDriveAtv61_standardMode));
            return parameters;
        }

        /// <summary>
        /// Same three-condition layout, with the reference checked on ATB#Drive_Reference_Size5A.
        /// </summary>
        private static IEnumerable DriveSize5A(List<string> localDriveAtv71_Reference, List<string> localDriveAtv71_firmwareVersion, List<string> localDriveAtv71_standardMode)
        {
            List<TopologyParameter> parameters = new List<TopologyParameter>();
            string sdrReferencePath = "MDL#Topology" + "|" + "CFG#Drive_Temp" + "|" + "PRM#Drive_Identification" + "|" + "ATB#Drive_Reference_Size5A";
            parameters.Add(new TopologyParameter(sdrReferencePath, localDriveAtv71_Reference));
            parameters.Add(new TopologyParameter(_DriveAtv61_VGPPath, localDriveAtv71_firmwareVersion));
            parameters.Add(new TopologyParameter(_DriveAtv61_StandardModePath, localDriveAtv71_standardMode));
            return parameters;
        }

        /// <summary>
        /// Same three-condition layout, with the reference checked on ATB#Drive_Reference_Fusion.
        /// </summary>
        private static IEnumerable DriveFusion(List<string> localDriveAtv61_Reference, List<string> localDriveAtv61_VGP, List<string> localDriveAtv61_standardMode)
        {
            List<TopologyParameter> parameters = new List<TopologyParameter>();
            string sdrReferencePath = "MDL#Topology" + "|" + "CFG#Drive_Temp" + "|" + "PRM#Drive_Identification" + "|" + "ATB#Drive_Reference_Fusion";
            parameters.Add(new TopologyParameter(sdrReferencePath, localDriveAtv61_Reference));
            parameters.Add(new TopologyParameter(_DriveAtv61_VGPPath, localDriveAtv61_VGP));
            parameters.Add(new TopologyParameter(_DriveAtv61_StandardModePath, localDriveAtv61_standardMode));
            return parameters;
        }

        /// <summary>
        /// Same three-condition layout, with the reference checked on ATB#Drive_Reference_S387.
        /// </summary>
        private static IEnumerable DriveS387(List<string> localDriveAtv61_Reference, List<string> localDriveAtv61_VGP, List<string> localDriveAtv61_standardMode)
        {
            List<TopologyParameter> parameters = new List<TopologyParameter>();
            string sdrReferencePath = "MDL#Topology" + "|" + "CFG#Drive_Temp" + "|" + "PRM#Drive_Identification" + "|" + "ATB#Drive_Reference_S387";
            parameters.Add(new TopologyParameter(sdrReferencePath, localDriveAtv61_Reference));
            parameters.Add(new TopologyParameter(_DriveAtv61_VGPPath, localDriveAtv61_VGP));
            parameters.Add(new TopologyParameter(_DriveAtv61_StandardModePath, localDriveAtv61_standardMode));
            return parameters;
        }

        /// <summary>
        /// Same three-condition layout, with the reference checked on ATB#Drive_Reference_RSX;
        /// DriveV63, DriveV66 and their standard twins all use it.
        /// </summary>
        private static IEnumerable DriveRSX(List<string> localDriveAtv61_Reference, List<string> localDriveAtv61_VGP, List<string> localDriveAtv61_standardMode)
        {
            List<TopologyParameter> parameters = new List<TopologyParameter>();
            string sdrReferencePath = "MDL#Topology" + "|" + "CFG#Drive_Temp" + "|" + "PRM#Drive_Identification" + "|" + "ATB#Drive_Reference_RSX";
            parameters.Add(new TopologyParameter(sdrReferencePath, localDriveAtv61_Reference));
            parameters.Add(new TopologyParameter(_DriveAtv61_VGPPath, localDriveAtv61_VGP));
            parameters.Add(new TopologyParameter(_DriveAtv61_StandardModePath, localDriveAtv61_standardMode));
            return parameters;
        }

        #endregion

        #endregion

        #endregion Drive

        #region Option Boards

        #region Paths

        /// <summary>
        /// {0} takes the bare slot id, so slot 1 becomes RsxOB1 and slot 2 RsxOB2.
        /// </summary>
        private const string _OptionBoardPathId                  = @"RsxOB{0}";
        /// <summary>
        /// Both slot ids are strings because they are only used as Format arguments.
        /// </summary>
        private const string _OptionBoardSlot1Id                 = @"1";
        private const string _OptionBoardSlot2Id                 = @"2";
        /// <summary>
        /// {0} is the drive id and {1} the board id; with Drive and RsxOB1 the path is
        /// MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#RsxOB1_Temp|PRM#RsxOB1_Identification|ATB#RsxOB1_CardType.
        /// </summary>
        private const string _OptionBoardCardTypeAttributePath        = "MDL#Topology" + "|CFG#System_Temp" + "|CFG#{0}_Temp" + "|CFG#{1}_Temp" + "|PRM#{1}_Identification" + "|ATB#{1}_CardType";
        /// <summary>
        /// Same layout ending in ATB#RsxOBn_IsStandardMode, so option boards are checked against
        /// their own mode attribute rather than the drive's.
        /// </summary>
        private const string _OptionBoardStandardModeAttributePath        = "MDL#Topology" + "|CFG#System_Temp" + "|CFG#{0}_Temp" + "|CFG#{1}_Temp" + "|PRM#{1}_Identification" + "|ATB#{1}_IsStandardMode";
        /// <summary>
        /// Same layout ending in ATB#RsxOBn_ATVIMC_TYPE, the attribute that takes S or G for the
        /// IMC entries.
        /// </summary>
        private const string _OptionBoardIMCTypeAttributePath        = "MDL#Topology" + "|CFG#System_Temp" + "|CFG#{0}_Temp" + "|CFG#{1}_Temp" + "|PRM#{1}_Identification" + "|ATB#{1}_ATVIMC_TYPE";

        // OptionBoard ModuleToLoad Paths
        private const string _OptionBoardModuleToLoadAttributePath = "MDL#Topology" + "|CFG#System_Temp" + "|CFG#{0}_Temp" + "|CFG#{1}_Temp" + "|ATB#DeviceModuleToLoad";

        #endregion

        #region Data structure

        /// <summary>
        /// Also reused for encoder boards, where cardType carries the hardware type code and
        /// standardMode is not passed on.
        /// </summary>
        private class topologyPair
        {
            public string topologyId;
            public string cardType;
            /// <summary>
            /// Defaults to NO, so entries built with the two-argument constructor become
            /// expert-mode candidates.
            /// </summary>
            public string standardMode = "NO";

            public topologyPair(string topo, string cardType)
            {
                this.topologyId = topo;
                this.cardType = cardType;
            }
            /// <summary>
            /// Used for the .Standard entries, which pass YES explicitly.
            /// </summary>
            public topologyPair(string topo, string cardType, string isStandardMode)
            {
                this.topologyId = topo;
                this.cardType = cardType;
                this.standardMode = isStandardMode;
            }
        }

        /// <summary>
        /// Same shape as topologyPair, but the code it holds is an IMC type letter, which is
        /// matched on the ATVIMC_TYPE attribute instead of the card type.
        /// </summary>
        private class topologyPairIMC
        {
            public string topologyId;
            public string imcType;
            /// <summary>
            /// Defaults to NO, exactly as in topologyPair.
            /// </summary>
            public string standardMode = "NO";

            public topologyPairIMC(string topo, string type)
            {
                this.topologyId = topo;
                this.imcType = type;
            }
            public topologyPairIMC(string topo, string type, string isStandardMode)
            {
                this.topologyId = topo;
                this.imcType = type;
                this.standardMode = isStandardMode;
            }
        }


        /*************************************************************************/
        // Modif to fulfill RDE_78141
        private static readonly topologyPair[] OptionBoardsTab =
        {
            new topologyPair("RsxDtm.OB.None.v1","0"),
            new topologyPair("RsxDtm.OB.BasicIO.v1","5"),
            new topologyPair("RsxDtm.OB.CCLink.v1","21"),
            new topologyPair("RsxDtm.OB.DeviceNet.v1","18"),
            new topologyPair("RsxDtm.OB.Ethernet.v1","16"),
            new topologyPair("RsxDtm.OB.EthernetIP.v1","20"),
            new topologyPair("RsxDtm.OB.ExtendedIO.v1","6"),
            new topologyPair("RsxDtm.OB.FIPIO301.v1","1010"),
            new topologyPair("RsxDtm.OB.FIPIO311.v1","10"),
            new topologyPair("RsxDtm.OB.InterbusS.v1","14"),
            new topologyPair("RsxDtm.OB.ModbusPlus.v1","12"),
            new topologyPair("RsxDtm.OB.PLC.v1","71"),
            new topologyPair("RsxDtm.OB.ProfibusDP.v1","15"),
            new topologyPair("RsxDtm.OB.Pump1.v1","105"),
            new topologyPair("RsxDtm.OB.Pump2.v1","106"),
            new topologyPair("RsxDtm.OB.UnitelWay.v1","11"),
            new topologyPair("RsxDtm.OB.BACnet.v1","33"),
            new topologyPair("RsxDtm.OB.LonWorks.v1","31"),
            new topologyPair("RsxDtm.OB.ApogeeFLNP1.v1","32"),
            new topologyPair("RsxDtm.OB.MetaSysN2.v1","24"),
            new topologyPair("RsxDtm.OB.Profinet.v1","37"),
            new topologyPair("RsxDtm.OB.EtherCAT.v1","35"),
            new topologyPair("RsxDtm.OB.EthernetRSTP.v1","36"),
            
            #region  Standard Version
            
            new topologyPair("RsxDtm.OB.CCLink.v1.Standard","21","YES"),
            new topologyPair("RsxDtm.OB.DeviceNet.v1.Standard","18","YES"),
            new topologyPair("RsxDtm.OB.Ethernet.v1.Standard","16","YES"),
            new topologyPair("RsxDtm.OB.EthernetIP.v1.Standard","20","YES"),
            new topologyPair("RsxDtm.OB.FIPIO301.v1.Standard","1010","YES"),
            new topologyPair("RsxDtm.OB.FIPIO311.v1.Standard","10","YES"),
            new topologyPair("RsxDtm.OB.InterbusS.v1.Standard","14","YES"),
            new topologyPair("RsxDtm.OB.ModbusPlus.v1.Standard","12","YES"),
            new topologyPair("RsxDtm.OB.PLC.v1.Standard","71","YES"),
            new topologyPair("RsxDtm.OB.ProfibusDP.v1.Standard","15","YES"),
            new topologyPair("RsxDtm.OB.Pump1.v1.Standard","105","YES"),
            new topologyPair("RsxDtm.OB.Pump2.v1.Standard","106","YES"),
            new topologyPair("RsxDtm.OB.UnitelWay.v1.Standard","11","YES"),
            new topologyPair("RsxDtm.OB.BACnet.v1.Standard","33","YES"),
            new topologyPair("RsxDtm.OB.LonWorks.v1.Standard","31","YES"),
            new topologyPair("RsxDtm.OB.ApogeeFLNP1.v1.Standard","32","YES"),
            new topologyPair("RsxDtm.OB.MetaSysN2.v1.Standard","24","YES"),
            new topologyPair("RsxDtm.OB.EthernetRSTP.v1.Standard", "36","YES"),
            new topologyPair("RsxDtm.OB.EtherCAT.v1.Standard", "35","YES"),
            new topologyPair("RsxDtm.OB.Profinet.v1.Standard","37","YES")
            #endregion  Standard Version
        };

        /// <summary>
        /// Holds the types S and G, each in a NO form and a YES form; the ids differ in the _G
        /// infix and the .Standard suffix.
        /// </summary>
        private static readonly topologyPairIMC[] OptionBoardsTabATVIMC =
        {
            new topologyPairIMC("RsxDtm.OB.ATV_IMC.v1","S"),
            new topologyPairIMC("RsxDtm.OB.ATV_IMC_G.v1","G"),
            new topologyPairIMC("RsxDtm.OB.ATV_IMC.v1.Standard","S","YES"),
            new topologyPairIMC("RsxDtm.OB.ATV_IMC_G.v1.Standard","G","YES")
        };

        /*************************************************************************/
        #endregion

        #region Topology methods

        private void RegisterOptionBoardTopologyData(string slotId)
        {
            // Register optBoard datas (type and config to call)
            string optBoardPath = string.Format(CultureInfo.InvariantCulture, _OptionBoardPathId, slotId);
            // Every board registered for a slot shares this target, for example
            // MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#RsxOB1_Temp|ATB#DeviceModuleToLoad
            // for slot 1.
            string optBoardModuleToLoadPath = string.Format(CultureInfo.InvariantCulture, _OptionBoardModuleToLoadAttributePath, _Atv61DrivePathId, optBoardPath);

            // Entries built without a third argument require NO. None, BasicIO and ExtendedIO have
            // no .Standard counterpart, so for card types 0, 5 and 6 only a NO candidate is
            // registered.
            foreach (topologyPair candidate in OptionBoardsTab)
            {
                // Uses the three-argument OptionBoard overload, so each candidate checks both the
                // card type and the board's own IsStandardMode.
                TopologyConfiguration topologyConfigurationOB = new TopologyConfiguration(OptionBoard(slotId, candidate.cardType, candidate.standardMode));
                this.topologyModulesList.Add(new TopologyModule(candidate.topologyId, optBoardModuleToLoadPath, topologyConfigurationOB));
            }
        }

        private void RegisterOptionBoardATVIMCTopologyData(string slotId)
        {
            // Register optBoard datas (type and config to call)
            string optBoardPath = string.Format(CultureInfo.InvariantCulture, _OptionBoardPathId, slotId);
            // Same target path as the ordinary option boards in the same slot.
            string optBoardModuleToLoadPath = string.Format(CultureInfo.InvariantCulture, _OptionBoardModuleToLoadAttributePath, _Atv61DrivePathId, optBoardPath);

            // Four candidates per slot, added in table order after both slots' ordinary boards.
            foreach (topologyPairIMC candidate in OptionBoardsTabATVIMC)
            {
                // Each candidate checks the IMC type letter and the board's mode, and not the card
                // type attribute.
                TopologyConfiguration topologyConfigurationOB = new TopologyConfiguration(OptionBoardIMC(slotId, candidate.imcType, candidate.standardMode));
                this.topologyModulesList.Add(new TopologyModule(candidate.topologyId, optBoardModuleToLoadPath, topologyConfigurationOB));
            }
        }

        /// <summary>
        /// Two-argument form: builds only the card-type condition, with no mode condition.
        /// </summary>
        private static IEnumerable OptionBoard(string slotId, string cardTypeId)
        {
            // A new one-element list, so each candidate has its own accepted-value list.
            List<string> localOptionBoard_cardType = new List<string>
                {
                    cardTypeId
                };
            List<TopologyParameter> parameters = new List<TopologyParameter>();
            // The slot id is formatted again here, so callers pass only the bare digit.
            string optBoardPath = string.Format(CultureInfo.InvariantCulture, _OptionBoardPathId, slotId);
            string optBoardCardTypePath = string.Format(CultureInfo.InvariantCulture, _OptionBoardCardTypeAttributePath, _Atv61DrivePathId, optBoardPath);
            parameters.Add(new TopologyParameter(optBoardCardTypePath, localOptionBoard_cardType));
            return parameters;
        }

        /// <summary>
        /// Example: slot 2, card 16 and YES give two conditions,
        /// ...|PRM#RsxOB2_Identification|ATB#RsxOB2_CardType accepting 16 and
        /// ...|ATB#RsxOB2_IsStandardMode accepting YES.
        /// </summary>
        private static IEnumerable OptionBoard(string slotId, string cardTypeId, string localDriveAtv61_standardMode)
        {
            List<string> localOptionBoard_cardType = new List<string>
                {
                    cardTypeId
                };

            // The mode value is wrapped in its own single-element list, matching the list form
            // TopologyParameter receives.
            List<string> local_OptionBoardAtv61_isStandardMode = new List<string>
                {
                    localDriveAtv61_standardMode
                };

            List<TopologyParameter> parameters = new List<TopologyParameter>();
            string optBoardPath = string.Format(CultureInfo.InvariantCulture, _OptionBoardPathId, slotId);
            string optBoardCardTypePath = string.Format(CultureInfo.InvariantCulture, _OptionBoardCardTypeAttributePath, _Atv61DrivePathId, optBoardPath);
            string optBoardStandardModePath = string.Format(CultureInfo.InvariantCulture, _OptionBoardStandardModeAttributePath, _Atv61DrivePathId, optBoardPath);
            // Card type is added first and mode second; the order of the list follows these calls.
            parameters.Add(new TopologyParameter(optBoardCardTypePath, localOptionBoard_cardType));
            parameters.Add(new TopologyParameter(optBoardStandardModePath, local_OptionBoardAtv61_isStandardMode));
            return parameters;
        }

        /// <summary>
        /// Example: slot 1, type G and NO give ...|PRM#RsxOB1_Identification|ATB#RsxOB1_ATVIMC_TYPE
        /// accepting G and ...|ATB#RsxOB1_IsStandardMode accepting NO.
        /// </summary>
        private static IEnumerable OptionBoardIMC(string slotId, string imcTypeId, string localDriveAtv71_standardMode)
        {
            List<string> localOptionBoardATVIMC_type = new List<string>
                {
                    imcTypeId
                };

            List<string> localOptionBoardATVIMC_isStandardMode = new List<string>
                {
                    localDriveAtv71_standardMode
                };

            List<TopologyParameter> parameters = new List<TopologyParameter>();
            string optBoardPath = string.Format(CultureInfo.InvariantCulture, _OptionBoardPathId, slotId);
            string optBoardIMCTypePath = string.Format(CultureInfo.InvariantCulture, _OptionBoardIMCTypeAttributePath, _Atv61DrivePathId, optBoardPath);
            // The mode path is the same one the ordinary option boards use, so an IMC board and an
            // ordinary board in the same slot check the same mode attribute.
            string optBoardStandardModePath = string.Format(CultureInfo.InvariantCulture, _OptionBoardStandardModeAttributePath, _Atv61DrivePathId, optBoardPath);
            parameters.Add(new TopologyParameter(optBoardIMCTypePath, localOptionBoardATVIMC_type));
            parameters.Add(new TopologyParameter(optBoardStandardModePath, localOptionBoardATVIMC_isStandardMode));
            return parameters;
        }

        #endregion
        #endregion Option Boards

        #region EncoderBoard

        #region Paths

        /// <summary>
        /// No slot placeholder: there is one encoder board location, RsxEB.
        /// </summary>
        private const string _EncoderBoardPathId                 = @"RsxEB";
        /// <summary>
        /// With Drive and RsxEB the path is
        /// MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#RsxEB_Temp|PRM#RsxEB_Identification|ATB#RsxEB_HardwareType.
        /// </summary>
        private const string _EncoderBoardHardwareTypeAttributePath      = "MDL#Topology" + "|CFG#System_Temp" + "|CFG#{0}_Temp" + "|CFG#{1}_Temp" + "|PRM#{1}_Identification" + "|ATB#{1}_HardwareType";

        // Encoder ModuleToLoad Paths
        private const string _EncoderBoardModuleToLoadAttributePath = "MDL#Topology" + "|CFG#System_Temp" + "|CFG#{0}_Temp" + "|CFG#{1}_Temp" + "|ATB#DeviceModuleToLoad";

        #endregion

        #region Data structure

        /*************************************************************************/
        // Modif to fulfill RDE_78141
        private static readonly topologyPair[] EncoderBoardsTab =
        {
            new topologyPair("RsxDtm.EB.None.v1","0"),
            new topologyPair("RsxDtm.EB.OpenCollector12V.v1","4"),
            new topologyPair("RsxDtm.EB.OpenCollector15V.v1","3"),
            new topologyPair("RsxDtm.EB.PushPull12V.v1","7"),
            new topologyPair("RsxDtm.EB.PushPull15V.v1","6"),
            new topologyPair("RsxDtm.EB.PushPull24V.v1","2"),
            new topologyPair("RsxDtm.EB.RS422_5V.v1","1"),
            new topologyPair("RsxDtm.EB.RS422_5V_ESIM.v1","10"),
            new topologyPair("RsxDtm.EB.RS422_15V.v1","5")
        };
        /*************************************************************************/

        #endregion

        #region Topology methods

        private void RegisterEncoderBoardTopologyData()
        {
            // Register encoder board datas (type and config to call)
            string encoderBoardModuleToLoadPath = string.Format(CultureInfo.InvariantCulture, _EncoderBoardModuleToLoadAttributePath, _Atv61DrivePathId, _EncoderBoardPathId);

            // Only the type code is used; the standardMode field keeps its default NO but is not
            // passed on, so encoder candidates carry no mode condition.
            foreach (topologyPair candidate in EncoderBoardsTab)
            {
                // Each candidate gets a new condition list holding a single hardware-type
                // condition.
                TopologyConfiguration topologyConfiguration = new TopologyConfiguration(EncoderBoard(candidate.cardType));
                this.topologyModulesList.Add(new TopologyModule(candidate.topologyId, encoderBoardModuleToLoadPath, topologyConfiguration));
            }
        }

        /// <summary>
        /// Example: the RS422_5V_ESIM entry passes 10, giving one condition on
        /// ...|PRM#RsxEB_Identification|ATB#RsxEB_HardwareType that accepts only 10.
        /// </summary>
        private static IEnumerable EncoderBoard(string hardwareTypeId)
        {
            List<string> local_EncoderBoardHardware_hardwareType = new List<string>
                {
                    hardwareTypeId
                };

            List<TopologyParameter> parameters = new List<TopologyParameter>();
            // The path is the same for every encoder candidate; only the accepted value changes.
            string encoderBoardHardwareTypePath = string.Format(CultureInfo.InvariantCulture, _EncoderBoardHardwareTypeAttributePath, _Atv61DrivePathId, _EncoderBoardPathId);
            parameters.Add(new TopologyParameter(encoderBoardHardwareTypePath, local_EncoderBoardHardware_hardwareType));
            return parameters;
        }
        #endregion

        #endregion
    }
}
