/*
 * Writes plain-text reports for one assay. The property tables are laid out as grids with one
 * column per cut and one row per property, framed by start and end marker lines. The constructor
 * opens an append-mode writer to CharacterizationResults.txt, and WriteResultToFile sends its
 * chosen sections through that shared writer and then closes it. The checking methods compare raw
 * table values against values the assay computes per cut or in bulk, and append one-line findings
 * to their own text files. Each of those methods opens and closes its own writer.
 * WritePropertyResult rebuilds a separate per-assay file through mypropTW.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// Holds the assay being reported and the writers the write methods share, so one instance
    /// serves one assay and one report run.
    /// </summary>
    public class CharacterizationResultWriter
    {
        /// <summary>
        /// Sentinel value: WriteMicroCutTable skips any ordering comparison in which either operand
        /// equals it.
        /// </summary>
        public const double FEMPTY = -32767.0;
        public IAfamAssay myAssay = null;
        /// <summary>
        /// Opened in append mode, relative to the current working directory, as soon as the object
        /// is created, so each instance adds to the existing file. WriteResultToFile closes it, so
        /// every section that writes through myTW must run before that close, and the instance
        /// can't produce a second report afterwards.
        /// </summary>
        public TextWriter myTW = new StreamWriter("CharacterizationResults.txt", true);
        /// <summary>
        /// Stays null until WritePropertyResult creates it. WritePropertyTable writes through it,
        /// so that method only works inside WritePropertyResult.
        /// </summary>
        public TextWriter mypropTW = null;

        /// <summary>
        /// Stores the assay as given; a null assay is kept and only fails later, when a write
        /// method dereferences myAssay.
        /// </summary>
        public CharacterizationResultWriter(IAfamAssay assay)
        {
            myAssay = assay;
        }

        /// <summary>
        /// Writes the start marker, the assay's description name, the requested sections in the
        /// fixed order info, input, characterization, then the end marker, and closes myTW. It
        /// returns true on every path; the section methods' return values are not read.
        /// </summary>
        public bool WriteResultToFile(bool NeedInfo, bool NeedInput, bool NeedCharacterization)
        {
            bool result = true;
            //write head
            myTW.WriteLine("===========StartAssay===========");
            string assayTitleandName = myAssay.Description.Name;
            myTW.WriteLine(assayTitleandName);

            //write body            
            if (NeedInfo)
                this.WriteAssayInfo();
            if (NeedInput)
                this.WriteInput();
            if (NeedCharacterization)
                this.WriteCharacterization();

            // Each extra section runs only when its local flag is true. With the values set here,
            // none of them runs from this method, but they stay public and can be called on their
            // own. Any that write to myTW must be called before the close below.
            bool writeMicroTable = false;
            if (writeMicroTable)
                this.WriteMicroCutTable();

            bool writeCompareResult = false;
            if (writeCompareResult)
                this.WriteCompareResult();

            bool writeRMSD = false;
            if (writeRMSD)
                this.WriteRMSD();

            bool writeMatchLightEnd = false;
            if (writeMatchLightEnd)
                this.WriteMatchLightEnd();

            bool writePNAAddup = false;
            if (writePNAAddup)
                this.WritePNAInfo();
        
            //write end
            myTW.WriteLine("===========EndAssay===========");
            // Closing here ends the shared writer's life, so this method must be the last use of
            // myTW on this instance.
            myTW.Close();

            return result;
        }

        /// <summary>
        /// Runs the four characterization sections in order: summary, pure components,
        /// distillation, messages. It returns true even when the message section returns false.
        /// </summary>
        public bool WriteCharacterization()
        {
            bool result = true;
            this.WriteCharacterization_OutputSummary();
            this.WriteCharacterization_PureComponent();
            this.WriteCharacterization_Distillation();
            this.WriteCharacterization_Message();

            return result;
        }

        /// <summary>
        /// Runs the three raw-input sections in order: summary, pure components, distillation data.
        /// It always returns true.
        /// </summary>
        public bool WriteInput()
        {
            bool result = true;
            this.WriteInput_InputSummary();
            this.WriteInput_PureComponent();
            this.WriteInput_DistillationData();

            return result;
        }

        /// <summary>
        /// Both called methods return true without writing, so this section adds nothing to the
        /// file.
        /// </summary>
        public bool WriteAssayInfo()
        {
            bool result = true;
            this.WriteAssay_Description();
            this.WriteAssay_Details();

            return result;
        }

        /// <summary>
        /// Writes the Characterization table. The header line lists every cut as its name followed
        /// by the lower and upper temperatures at four significant digits; a cut named Naphtha
        /// spanning 70 to 220 becomes "Naphtha(70~220C)". Then it writes one line per property
        /// instance.
        /// </summary>
        public bool WriteCharacterization_OutputSummary()
        {
            bool result = true;
            IAfamPropertiesForCutsTable myPropCutTable = this.myAssay.Characterization;
            IEnumerable<IAfamPropertyInstance> myPropCutTable_Pro = myPropCutTable.Properties.PropertyInstances;
            myTW.WriteLine("==========StartOutputSummary========");
            //write cut name
            string outputString = string.Empty;
            foreach (IAfamCutDescription cut in myPropCutTable.Cuts.Cuts)
            {
                string LBPTString = cut.LowerTemperature.ValueSI.ToString("G4");
                string HBPTString = cut.UpperTemperature.ValueSI.ToString("G4");
                string BPTString = "(" + LBPTString + "~" + HBPTString + "C)";
                string cutNameString = cut.Name + BPTString;
                outputString = outputString + cutNameString + "   ";
            }
            myTW.WriteLine(outputString);
            int lineCount = 0;
            foreach (IAfamPropertyInstance pro in myPropCutTable_Pro)
            {
                string proValueString = string.Empty;
                string proNameString = pro.Property.Name;
                // The row index is appended straight after the name with no separator: a property
                // named Density in row 0 is labelled "Density0".
                proValueString = proValueString + proNameString + lineCount.ToString() + "     ";
                foreach (IAfamCutDescription cut in myPropCutTable.Cuts.Cuts)
                {
                    IAfamPropertyValue proValue = myPropCutTable[cut, pro];
                    // Null or empty cells are skipped rather than printed, so a row with gaps has
                    // fewer entries than the header has cuts, and its values shift left.
                    if (proValue != null && proValue.VType != AfamValueType.avtEmpty)
                    {
                        proValueString = proValueString + proValue.ValueSI.ToString("G4") + "    ";
                    }
                }
                myTW.WriteLine(proValueString);
                lineCount++;
            }
            myTW.WriteLine("==========EndOutputSummary========");
            return result;
        }

        /// <summary>
        /// Writes MassComposition rows of the CharacterizedComponents table. If that table has no
        /// cuts, a substitute table is built and recut by the assay, and that substitute is what
        /// gets printed.
        /// </summary>
        public bool WriteCharacterization_PureComponent()
        {
            bool result = true;
            IAfamPropertiesForCutsTable myPropCutTable = this.myAssay.CharacterizedComponents;
            IEnumerable<IAfamPropertyInstance> myPropCutTable_Pro = myPropCutTable.Properties.PropertyInstances;
            if (myPropCutTable.Cuts.Cuts.Count() == 0)
            {
                // The fallback table has two cuts: WholeCrude, from the IBP constant to the FBP
                // constant, and WholeNaphtha, from 70 to 220.
                myPropCutTable = myAssay.CreatePropertiesForCutsTable("GCResultTable");
                IAfamCutDescription cutdescription = myPropCutTable.Cuts.CreateCut();
                cutdescription.Name = "WholeCrude";
                cutdescription.LowerTemperature.ValueSI = AFAMPreDefineValue.IBP;
                cutdescription.UpperTemperature.ValueSI = AFAMPreDefineValue.FBP;
                cutdescription = myPropCutTable.Cuts.CreateCut();
                cutdescription.Name = "WholeNaphtha";
                cutdescription.LowerTemperature.ValueSI = 70.0;
                cutdescription.UpperTemperature.ValueSI = 220.0;

                // The property rows are copied from the micro cut table before ReCut, so the new
                // table holds those rows when the assay fills it.
                myPropCutTable.Properties.Merge(myAssay.MicroCuts.Properties);
                myAssay.ReCut(myPropCutTable);

                // The table reference was replaced above, so the property sequence is re-read from
                // the new table; the earlier one belongs to the empty original.
                myPropCutTable_Pro = myPropCutTable.Properties.PropertyInstances;
            }

            myTW.WriteLine("==========StartOutput_PureComponent========");
            //write cut name
            string outputString = string.Empty;
            foreach (IAfamCutDescription cut in myPropCutTable.Cuts.Cuts)
            {
                string LBPTString = cut.LowerTemperature.ValueSI.ToString("G4");
                string HBPTString = cut.UpperTemperature.ValueSI.ToString("G4");
                string BPTString = "(" + LBPTString + "~" + HBPTString + "C)";
                string cutNameString = cut.Name + BPTString;
                outputString = outputString + cutNameString + "   ";
            }
            myTW.WriteLine(outputString);
            int lineCount = 0;

            int i = 0;
            // Count() and ElementAt(i) walk the sequence again on each pass unless the underlying
            // collection is a list.
            while (i < myPropCutTable_Pro.Count())
            {
                IAfamPropertyInstance pro = myPropCutTable_Pro.ElementAt(i);
                string proValueString = string.Empty;
                string proNameString = pro.Property.Name;
                
                // Only MassComposition instances that carry a parameter are printed. The row label
                // is the parameter's string followed by " (wt%)", and all other properties are
                // skipped.
                if (pro.Parameter != null && proNameString == "MassComposition")
                {
                    string proPars = pro.Parameter.StringValue;
                    proValueString = proValueString + proPars + " (wt%)" + "     ";
                    
                    foreach (IAfamCutDescription cut in myPropCutTable.Cuts.Cuts)
                    {
                        IAfamPropertyValue proValue = myPropCutTable[cut, pro];
                        if (proValue != null && proValue.VType != AfamValueType.avtEmpty)
                        {
                            proValueString = proValueString + proValue.ValueSI.ToString("G4") + "    ";                           
                        }
                    }                        
                        myTW.WriteLine(proValueString);
                        lineCount++;
                }                

                i++;
            }
            myTW.WriteLine("==========EndOutput_PureComponent========");
            return result;
        }

        /// <summary>
        /// Writes the CharacterizedDistillation table, one row per volume-percent property. If the
        /// table has no cuts, a one-cut substitute over WholeCrude is built and recut by the assay.
        /// </summary>
        public bool WriteCharacterization_Distillation()
        {
            bool result = true;
            IAfamPropertiesForCutsTable myPropCutTable = this.myAssay.CharacterizedDistillation;
            IEnumerable<IAfamPropertyInstance> myPropCutTable_Pro = myPropCutTable.Properties.PropertyInstances;
            if (myPropCutTable.Cuts.Cuts.Count() == 0)
            {
                myPropCutTable = myAssay.CreatePropertiesForCutsTable("DistillationResultTable");
                IAfamCutDescription cutdescription = myPropCutTable.Cuts.CreateCut();
                cutdescription.Name = "WholeCrude";
                cutdescription.LowerTemperature.ValueSI = AFAMPreDefineValue.IBP;
                cutdescription.UpperTemperature.ValueSI = AFAMPreDefineValue.FBP;
                // Each of these nine volume percentages becomes one "Distillation Vol @ X Pct"
                // instance with method "TBP", so the fallback table prints nine rows.
                double[] lvRates = new double[] { 0, 5, 10, 30, 50, 70, 90, 95, 100 };
                for (int i = 0; i < lvRates.Count(); i++)
                {
                    IAfamPropertyInstance pro = myPropCutTable.Properties.CreatePropertyInstance("Distillation Vol @ X Pct");
                    pro.Parameter.ValueSI = lvRates[i];
                    pro.Method = "TBP";
                }
                myAssay.ReCut(myPropCutTable);
                myPropCutTable_Pro = myPropCutTable.Properties.PropertyInstances;
            }

            myTW.WriteLine("==========StartOutput_Distillation========");
            //write cut name
            string outputString = string.Empty;
            foreach (IAfamCutDescription cut in myPropCutTable.Cuts.Cuts)
            {
                string LBPTString = cut.LowerTemperature.ValueSI.ToString("G4");
                string HBPTString = cut.UpperTemperature.ValueSI.ToString("G4");
                string BPTString = "(" + LBPTString + "~" + HBPTString + "C)";
                string cutNameString = cut.Name + BPTString;
                outputString = outputString + cutNameString + "   ";
            }
            myTW.WriteLine(outputString);
            int lineCount = 0;
            for (int i = 0; i < myPropCutTable_Pro.Count(); i++)
            {
                IAfamPropertyInstance pro = myPropCutTable_Pro.ElementAt(i);
                string proValueString = string.Empty;
                // Every property instance in this table is expected to carry a parameter; a null
                // Parameter throws here. The parameter is printed without a format, so 50 gives
                // "Temp. at 50 % Vol. Distil.".
                string lvString = pro.Parameter.ValueSI.ToString();
                proValueString = proValueString + "Temp. at " + lvString + " % Vol. Distil." + "     ";
                foreach (IAfamCutDescription cut in myPropCutTable.Cuts.Cuts)
                {
                    IAfamPropertyValue proValue = myPropCutTable[cut, pro];
                    if (proValue != null && proValue.VType != AfamValueType.avtEmpty)
                    {
                        proValueString = proValueString + proValue.ValueSI.ToString("G4") + "    ";
                    }
                }
                myTW.WriteLine(proValueString);
                lineCount++;
            }
            myTW.WriteLine("==========EndOutput_Distillation========");
            return result;
        }

        /// <summary>
        /// Writes each string from the assay's Errors between the message markers.
        /// </summary>
        public bool WriteCharacterization_Message()
        {
            bool result = true;
            myTW.WriteLine("==========StartMessage========");
            // A null Errors list makes the method return false right after the start marker, so no
            // end marker follows in that case.
            if (myAssay.Errors == null) return false;
            foreach (string message in myAssay.Errors)
            {
                myTW.WriteLine(message);
            }
            myTW.WriteLine("==========EndMessage========");

            return result;
        }

        /// <summary>
        /// Writes the MergedRawData table with the same header as the output summary.
        /// </summary>
        public bool WriteInput_InputSummary()
        {
            bool result = true;
            IAfamPropertiesForCutsTable myPropCutTable = this.myAssay.MergedRawData;
            IEnumerable<IAfamPropertyInstance> myPropCutTable_Pro = myPropCutTable.Properties.PropertyInstances;
            myTW.WriteLine("==========StartInputSummary========");
            //write cut name
            string outputString = string.Empty;
            foreach (IAfamCutDescription cut in myPropCutTable.Cuts.Cuts)
            {
                string LBPTString = cut.LowerTemperature.ValueSI.ToString("G4");
                string HBPTString = cut.UpperTemperature.ValueSI.ToString("G4");
                string BPTString = "(" + LBPTString + "~" + HBPTString + "C)";
                string cutNameString = cut.Name + BPTString;
                outputString = outputString + cutNameString + "   ";
            }
            myTW.WriteLine(outputString);
            int lineCount = 0;
            foreach (IAfamPropertyInstance pro in myPropCutTable_Pro)
            {
                string proValueString = string.Empty;
                string proNameString = pro.Property.Name;
                proValueString = proValueString + proNameString + lineCount.ToString() + "     ";
                foreach (IAfamCutDescription cut in myPropCutTable.Cuts.Cuts)
                {
                    IAfamPropertyValue proValue = myPropCutTable[cut, pro];
                    if (proValue != null && proValue.VType != AfamValueType.avtEmpty)
                    {
                        // Cell values use the value's own SI string form rather than the G4 format
                        // used in the characterization sections.
                        proValueString = proValueString + proValue.ValueStringSI + "    ";
                    }
                    else
                        proValueString = proValueString + "empty" + "    ";
                }
                myTW.WriteLine(proValueString);
                lineCount++;
            }
            myTW.WriteLine("==========EndInputputSummary========");
            return result;
        }

        /// <summary>
        /// Writes MassComposition rows of ComponentData, using the same two-cut fallback table as
        /// the characterized pure-component section when ComponentData has no cuts. Empty cells
        /// print "empty".
        /// </summary>
        public bool WriteInput_PureComponent()
        {
            bool result = true;
            IAfamPropertiesForCutsTable myPropCutTable = this.myAssay.ComponentData;
            IEnumerable<IAfamPropertyInstance> myPropCutTable_Pro = myPropCutTable.Properties.PropertyInstances;
            if (myPropCutTable.Cuts.Cuts.Count() == 0)
            {
                // Each call asks the assay for a new table under this name, and then adds the same
                // two cuts as the characterization fallback.
                myPropCutTable = myAssay.CreatePropertiesForCutsTable("GCResultTable");
                IAfamCutDescription cutdescription = myPropCutTable.Cuts.CreateCut();
                cutdescription.Name = "WholeCrude";
                cutdescription.LowerTemperature.ValueSI = AFAMPreDefineValue.IBP;
                cutdescription.UpperTemperature.ValueSI = AFAMPreDefineValue.FBP;
                cutdescription = myPropCutTable.Cuts.CreateCut();
                cutdescription.Name = "WholeNaphtha";
                cutdescription.LowerTemperature.ValueSI = 70.0;
                cutdescription.UpperTemperature.ValueSI = 220.0;

                myPropCutTable.Properties.Merge(myAssay.MicroCuts.Properties);
                myAssay.ReCut(myPropCutTable);

                myPropCutTable_Pro = myPropCutTable.Properties.PropertyInstances;
            }

            myTW.WriteLine("==========StartInputPureComponent========");
            //write cut name
            string outputString = string.Empty;
            foreach (IAfamCutDescription cut in myPropCutTable.Cuts.Cuts)
            {
                string LBPTString = cut.LowerTemperature.ValueSI.ToString("G4");
                string HBPTString = cut.UpperTemperature.ValueSI.ToString("G4");
                string BPTString = "(" + LBPTString + "~" + HBPTString + "C)";
                string cutNameString = cut.Name + BPTString;
                outputString = outputString + cutNameString + "   ";
            }
            myTW.WriteLine(outputString);
            int lineCount = 0;

            int i = 0;
            while (i < myPropCutTable_Pro.Count())
            {
                IAfamPropertyInstance pro = myPropCutTable_Pro.ElementAt(i);
                string proValueString = string.Empty;
                string proNameString = pro.Property.Name;

                // Same filter as the characterization section: only MassComposition instances with
                // a parameter, labelled by the parameter string.
                if (pro.Parameter != null && proNameString == "MassComposition")
                {
                    string proPars = pro.Parameter.StringValue;
                    proValueString = proValueString + proPars + " (wt%)" + "     ";

                    foreach (IAfamCutDescription cut in myPropCutTable.Cuts.Cuts)
                    {
                        IAfamPropertyValue proValue = myPropCutTable[cut, pro];
                        if (proValue != null && proValue.VType != AfamValueType.avtEmpty)
                        {
                            proValueString = proValueString + proValue.ValueSI.ToString("G4") + "    ";
                        }
                        else
                            proValueString = proValueString + "empty" + "    ";
                    }
                    myTW.WriteLine(proValueString);
                    lineCount++;
                }
                i++;
            }
            myTW.WriteLine("==========EndInput_PureComponent========");
            return result;
        }

        /// <summary>
        /// Writes the raw DistillationData table. It uses the same nine-percentage fallback as the
        /// characterized distillation section, but prints "empty" for missing cells so that each
        /// row keeps one entry per cut.
        /// </summary>
        public bool WriteInput_DistillationData()
        {
            bool result = true;
            IAfamPropertiesForCutsTable myPropCutTable = this.myAssay.DistillationData;
            IEnumerable<IAfamPropertyInstance> myPropCutTable_Pro = myPropCutTable.Properties.PropertyInstances;
            if (myPropCutTable.Cuts.Cuts.Count() == 0)
            {
                myPropCutTable = myAssay.CreatePropertiesForCutsTable("DistillationResultTable");
                IAfamCutDescription cutdescription = myPropCutTable.Cuts.CreateCut();
                cutdescription.Name = "WholeCrude";
                cutdescription.LowerTemperature.ValueSI = AFAMPreDefineValue.IBP;
                cutdescription.UpperTemperature.ValueSI = AFAMPreDefineValue.FBP;
                double[] lvRates = new double[] { 0, 5, 10, 30, 50, 70, 90, 95, 100 };
                for (int i = 0; i < lvRates.Count(); i++)
                {
                    IAfamPropertyInstance pro = myPropCutTable.Properties.CreatePropertyInstance("Distillation Vol @ X Pct");
                    pro.Parameter.ValueSI = lvRates[i];
                    pro.Method = "TBP";
                }
                myAssay.ReCut(myPropCutTable);
                myPropCutTable_Pro = myPropCutTable.Properties.PropertyInstances;
            }

            myTW.WriteLine("==========StartInput_Distillation========");
            //write cut name
            string outputString = string.Empty;
            foreach (IAfamCutDescription cut in myPropCutTable.Cuts.Cuts)
            {
                string LBPTString = cut.LowerTemperature.ValueSI.ToString("G4");
                string HBPTString = cut.UpperTemperature.ValueSI.ToString("G4");
                string BPTString = "(" + LBPTString + "~" + HBPTString + "C)";
                string cutNameString = cut.Name + BPTString;
                outputString = outputString + cutNameString + "   ";
            }
            myTW.WriteLine(outputString);
            int lineCount = 0;
            for (int i = 0; i < myPropCutTable_Pro.Count(); i++)
            {
                IAfamPropertyInstance pro = myPropCutTable_Pro.ElementAt(i);
                string proValueString = string.Empty;
                // As in the characterized distillation section, a null Parameter on any instance
                // throws here.
                string lvString = pro.Parameter.ValueSI.ToString();
                proValueString = proValueString + "Temp. at " + lvString + " % Vol. Distil." + "     ";
                foreach (IAfamCutDescription cut in myPropCutTable.Cuts.Cuts)
                {
                    IAfamPropertyValue proValue = myPropCutTable[cut, pro];
                    if (proValue != null && proValue.VType != AfamValueType.avtEmpty)
                    {
                        proValueString = proValueString + proValue.ValueSI.ToString("G4") + "    ";
                    }
                    else
                        proValueString = proValueString + "empty" + "    ";
                }
                myTW.WriteLine(proValueString);
                lineCount++;
            }
            myTW.WriteLine("==========EndInput_Distillation========");
            return result;
        }

        /// <summary>
        /// Returns true without writing anything.
        /// </summary>
        public bool WriteAssay_Description()
        {
            return true;
        }

        /// <summary>
        /// Returns true without writing anything.
        /// </summary>
        public bool WriteAssay_Details()
        {
            return true;
        }

        /// <summary>
        /// Appends three lines to ColdPropMicroCut.txt, one each for PourPoint, CloudPoint and
        /// FreezePoint. Each line holds the assay name, the property name, the values per cut, and
        /// a True/False ordering flag.
        /// </summary>
        public bool WriteMicroCutTable()
        {
            bool result = true;

            List<string> propertyNameList = new List<string>();
            propertyNameList.Add("PourPoint");
            propertyNameList.Add("CloudPoint");
            propertyNameList.Add("FreezePoint");

            IAfamPropertiesForCutsTable myPropCutTable = this.myAssay.MicroCuts;
            IEnumerable<IAfamPropertyInstance> myPropCutTable_Pro = myPropCutTable.Properties.PropertyInstances;

            // First() throws InvalidOperationException if the micro cut table has no instance of
            // one of the three properties. When there are several instances of a property, only
            // the first is used.
            IAfamPropertyInstance pro_pp = myPropCutTable.Properties.PropertyInstancesForProperty("PourPoint").First();
            IAfamPropertyInstance pro_cp = myPropCutTable.Properties.PropertyInstancesForProperty("CloudPoint").First();
            IAfamPropertyInstance pro_fp = myPropCutTable.Properties.PropertyInstancesForProperty("FreezePoint").First();

            //write cut name
            int lineCount = 0;
            string outputString_pp = string.Empty;
            string outputString_cp = string.Empty;
            string outputString_fp = string.Empty;

            string proNameString_pp = pro_pp.Property.Name;
            string proNameString_cp = pro_cp.Property.Name;
            string proNameString_fp = pro_fp.Property.Name;

            outputString_pp = outputString_pp + myAssay.Name + " " + proNameString_pp + ":     ";
            outputString_cp = outputString_cp + myAssay.Name + " " + proNameString_cp + ":     ";
            outputString_fp = outputString_fp + myAssay.Name + " " + proNameString_fp + ":     ";

            // Opened in append mode, so repeated runs accumulate lines. It is closed at the end of
            // the method.
            TextWriter propTW_Cold = new StreamWriter("ColdPropMicroCut.txt", true);
            bool corrCheckPass_pp = true;
            bool corrCheckPass_cp = true;
            bool corrCheckPass_fp = true;

            foreach (IAfamCutDescription cut in myPropCutTable.Cuts.Cuts)
            {
                IAfamPropertyValue proValue_pp = myPropCutTable[cut, pro_pp];
                IAfamPropertyValue proValue_cp = myPropCutTable[cut, pro_cp];
                IAfamPropertyValue proValue_fp = myPropCutTable[cut, pro_fp];
                // A cut contributes to the lines and the checks only when all three values are
                // present, so the three output lines always hold the same number of values.
                if (proValue_pp != null && proValue_pp.VType != AfamValueType.avtEmpty && proValue_cp != null && proValue_cp.VType != AfamValueType.avtEmpty && proValue_fp != null && proValue_fp.VType != AfamValueType.avtEmpty)
                {
                    outputString_pp = outputString_pp + proValue_pp.ValueSI.ToString("G4") + "    ";
                    outputString_cp = outputString_cp + proValue_cp.ValueSI.ToString("G4") + "    ";
                    outputString_fp = outputString_fp + proValue_fp.ValueSI.ToString("G4") + "    ";


                    // Each flag starts true and is cleared by one comparison in any cut. The pp
                    // flag clears when pour exceeds cloud, the cp flag when pour exceeds freeze,
                    // and the fp flag when cloud exceeds freeze. For example, pour 5 and cloud 3
                    // in one cut clear the pp flag. A comparison is skipped when either value
                    // equals FEMPTY.
                    if (proValue_pp.ValueSI != FEMPTY && proValue_cp.ValueSI != FEMPTY)
                        if (proValue_pp.ValueSI > proValue_cp.ValueSI) corrCheckPass_pp = false;

                    if (proValue_pp.ValueSI != FEMPTY && proValue_fp.ValueSI != FEMPTY)
                        if (proValue_pp.ValueSI > proValue_fp.ValueSI) corrCheckPass_cp = false;

                    if (proValue_cp.ValueSI != FEMPTY && proValue_fp.ValueSI != FEMPTY)
                        if (proValue_cp.ValueSI > proValue_fp.ValueSI) corrCheckPass_fp = false;
                }
            }

            // bool.ToString() yields "True" or "False", which ends each line.
            outputString_pp = outputString_pp + corrCheckPass_pp.ToString();
            outputString_cp = outputString_cp + corrCheckPass_cp.ToString();
            outputString_fp = outputString_fp + corrCheckPass_fp.ToString();

            propTW_Cold.WriteLine(outputString_pp);
            propTW_Cold.WriteLine(outputString_cp);
            propTW_Cold.WriteLine(outputString_fp);
            lineCount++;

            propTW_Cold.Close();

            return result;
        }

        /// <summary>
        /// For each raw PourPoint, CloudPoint or FreezePoint instance and each cut, appends "assay:
        /// property: lower-upper: raw:    computed" to ColdProp.txt. A line is written only when
        /// both the raw value and the assay's computed value are present.
        /// </summary>
        public bool WriteInputData()
        {
            bool result = true;
            IAfamPropertiesForCutsTable myPropCutTable = this.myAssay.MergedRawData;
            IEnumerable<IAfamPropertyInstance> myPropCutTable_Pro = myPropCutTable.Properties.PropertyInstances;

            int lineCount = 0;
            foreach (IAfamPropertyInstance pro in myPropCutTable_Pro)
            {
                string proNameString = pro.Property.Name;
                if (proNameString == "PourPoint" || proNameString == "CloudPoint" || proNameString == "FreezePoint")
                {
                    foreach (IAfamCutDescription cut in myPropCutTable.Cuts.Cuts)
                    {
                        string outputString = string.Empty;
                        IAfamPropertyValue proValue = myPropCutTable[cut, pro];
                        // Passing the raw table's own instance and cut returns the assay's
                        // computed value for the same cell, so the two can be printed side by
                        // side.
                        IAfamPropertyValue proValue_finalCutProp = this.myAssay.CutProperty(pro, cut);

                        if (proValue != null && proValue.VType != AfamValueType.avtEmpty && proValue_finalCutProp != null && proValue_finalCutProp.VType != AfamValueType.avtEmpty)
                        {
                            // The file is opened and closed in append mode for each written line.
                            // If no cell qualifies, the file isn't touched.
                            TextWriter propTW_Cold = new StreamWriter("ColdProp.txt", true);
                            outputString = outputString + proValue.ValueStringSI + ":    " + proValue_finalCutProp.ValueStringSI;
                            propTW_Cold.WriteLine(myAssay.Name + ": " + proNameString + ": " + cut.LowerTemperature.ValueStringSI + "-" + cut.UpperTemperature.ValueStringSI + ": " + outputString);
                            propTW_Cold.Close();
                        }
                    }
                }
                lineCount++;
            }
            return result;
        }

        /// <summary>
        /// Does the same as WriteInputData for one property, writing to
        /// CharacterizationResults_&lt;propname&gt;.txt. The name is matched exactly and
        /// case-sensitively; if nothing matches or no cell qualifies, no file is opened.
        /// </summary>
        public bool WriteInputDataForProp(string propname)
        {
            bool result = true;
            IAfamPropertiesForCutsTable myPropCutTable = this.myAssay.MergedRawData;
            IEnumerable<IAfamPropertyInstance> myPropCutTable_Pro = myPropCutTable.Properties.PropertyInstances;

            int lineCount = 0;
            foreach (IAfamPropertyInstance pro in myPropCutTable_Pro)
            {
                if (propname == pro.Property.Name)
                {
                    foreach (IAfamCutDescription cut in myPropCutTable.Cuts.Cuts)
                    {
                        string outputString = string.Empty;
                        IAfamPropertyValue proValue = myPropCutTable[cut, pro];
                        IAfamPropertyValue proValue_finalCutProp = this.myAssay.CutProperty(pro, cut);

                        if (proValue != null && proValue.VType != AfamValueType.avtEmpty && proValue_finalCutProp != null && proValue_finalCutProp.VType != AfamValueType.avtEmpty)
                        {
                            string strfile = "CharacterizationResults_" + propname + ".txt";
                            TextWriter propTW_Cold = new StreamWriter(strfile, true);
                            outputString = outputString + proValue.ValueStringSI + ":    " + proValue_finalCutProp.ValueStringSI;
                            propTW_Cold.WriteLine(myAssay.Name + ": " + propname + ": " + cut.LowerTemperature.ValueStringSI + "-" + cut.UpperTemperature.ValueStringSI + ": " + outputString);
                            propTW_Cold.Close();
                        }
                    }
                }
                
                lineCount++;
            }
            return result;
        }

        /// <summary>
        /// For each raw property, appends one line per cut that has a raw value. The line holds the
        /// raw value, the computed value for that cell, the cut's CentroidBoilTemp and its
        /// CutYieldByWt, with -999 for any computed value that is missing. Lines go to a file named
        /// after the property, plus tags for some properties.
        /// </summary>
        public bool WriteCompareResult()
        {
            bool result = true;
            IAfamPropertiesForCutsTable myPropCutTable = this.myAssay.MergedRawData;
            IEnumerable<IAfamPropertyInstance> myPropCutTable_Pro = myPropCutTable.Properties.PropertyInstances;

            // These two instances are created once and reused for every property and cut below.
            IAfamPropertyInstance pro_Comp = this.myAssay.CreatePropertyInstance("CentroidBoilTemp");
            IAfamPropertyInstance pro_Comp1 = this.myAssay.CreatePropertyInstance("CutYieldByWt");

            int lineCount = 0;
            foreach (IAfamPropertyInstance pro in myPropCutTable_Pro)
            {
                string proNameString = pro.Property.Name;

                // The parameter string is appended with no separator, so parameterized instances
                // of one property get distinct file names.
                if (pro.Parameter != null) proNameString += pro.Parameter.ValueStringSI;

                string strfile0 = proNameString;

                // Tracks the largest non-empty value of the property over all cuts, starting from
                // -999. It is computed for all five listed properties, but only read for
                // TotalAcidNumber.
                double totalAcidNumber = -999;
                int cutcount = -1;

                // Contains() is a substring test, so any property name that includes one of these
                // words also gets the tags.
                if (proNameString.Contains("TotalAcidNumber") || proNameString.Contains("WaxContent") || proNameString.Contains("RVP") || proNameString.Contains("CetaneNumber") || proNameString.Contains("CetaneIndex"))
                {
                    foreach (IAfamCutDescription cut in myPropCutTable.Cuts.Cuts)
                    {
                        IAfamPropertyValue proValue = myPropCutTable[cut, pro];
                        if (proValue != null && proValue.VType != AfamValueType.avtEmpty)
                        {
                            double v = proValue.ValueSI;
                            if (v > totalAcidNumber) totalAcidNumber = v;
                        }
                    }

                    if(proNameString.Contains("TotalAcidNumber") )
                    {
                        // A maximum above 0.5 adds "_High_". Anything else adds "_Low_", including
                        // the case where no cut had a value and the maximum stayed at -999.
                        if(totalAcidNumber > 0.5)
                            strfile0 += "_High_";
                        else
                            strfile0 += "_Low_";
                    }

                    // The density tag is added only when the bulk StdLiquidDensity comes back with
                    // VType avtPropertyValue. A value of exactly 870 or 920 matches none of the
                    // first three ranges and falls through to "_ExtraHeavy". Trace:
                    // TotalAcidNumber with a maximum of 0.8 and a density of 900 gives the file
                    // CompareResult_TotalAcidNumber_High__Medium.txt.
                    IAfamPropertyInstance spi = this.myAssay.CreatePropertyInstance("StdLiquidDensity");
                    IAfamPropertyValue b = this.myAssay.BulkProperty(spi);
                    if(b!=null && b.VType == AfamValueType.avtPropertyValue)
                    {
                        double d = b.ValueSI;
                        if(d<870) strfile0 += "_Light";
                        else if(d>870 && d<920) strfile0 += "_Medium";
                        else if(d>920 && d<1000) strfile0 += "_Heavy";
                        else strfile0 += "_ExtraHeavy";
                    }
                }


                string strfile = "CompareResult_" + strfile0 + ".txt";
                foreach (IAfamCutDescription cut in myPropCutTable.Cuts.Cuts)
                {
                    string outputString = string.Empty;
                    IAfamPropertyValue proValue = myPropCutTable[cut, pro];
                    IAfamPropertyValue proValue_finalCutProp = this.myAssay.CutProperty(pro, cut);
                    IAfamPropertyValue proValue_boilTemp = this.myAssay.CutProperty(pro_Comp, cut);
                    IAfamPropertyValue proValue_wtYield = this.myAssay.CutProperty(pro_Comp1, cut);

                    // Cuts without a raw value write nothing. The -999 defaults below stay in the
                    // line whenever the matching computed value is absent.
                    if (proValue != null && proValue.VType != AfamValueType.avtEmpty)
                    {
                        double vv = -999;
                        if (proValue_finalCutProp != null && proValue_finalCutProp.VType != AfamValueType.avtEmpty)
                            vv = proValue_finalCutProp.ValueSI;

                        double vv1 = -999;
                        if (proValue_boilTemp != null && proValue_boilTemp.VType != AfamValueType.avtEmpty)
                            vv1 = proValue_boilTemp.ValueSI;

                        double vv2 = -999;
                        if (proValue_wtYield != null && proValue_wtYield.VType != AfamValueType.avtEmpty)
                            vv2 = proValue_wtYield.ValueSI;

                        // Appends one line per cut, opening and closing the file each time.
                        TextWriter propTW_Cold = new StreamWriter(strfile, true);
                        outputString = outputString + proValue.ValueStringSI + ":    " + vv.ToString() + ":   "
                            + vv1.ToString() + ":   " + vv2.ToString();
                        propTW_Cold.WriteLine(myAssay.Name + ": " + proNameString + ": " + cut.LowerTemperature.ValueStringSI + "-" + cut.UpperTemperature.ValueStringSI + ": " + outputString);
                        propTW_Cold.Close();
                    }
                }                
                lineCount++;
            }
            return result;
        }

        /// <summary>
        /// For each raw property, appends one line to RMSD_&lt;name&gt;.txt. The line holds the
        /// assay name, the root-mean-square relative deviation of the computed values from the raw
        /// ones, the total cut count, and the count of cuts that had a raw value but no computed
        /// one.
        /// </summary>
        public bool WriteRMSD()
        {
            bool result = true;
            IAfamPropertiesForCutsTable myPropCutTable = this.myAssay.MergedRawData;
            IEnumerable<IAfamPropertyInstance> myPropCutTable_Pro = myPropCutTable.Properties.PropertyInstances;

            int lineCount = 0;
            foreach (IAfamPropertyInstance pro in myPropCutTable_Pro)
            {
                string proNameString = pro.Property.Name;
                if (pro.Parameter != null) proNameString += pro.Parameter.ValueStringSI;

                string strfile0 = proNameString;
                string strfile = "RMSD_" + strfile0 + ".txt";
                // The file is opened for every property before the cut loop, so each property
                // always gets a line, even when no cut had data.
                TextWriter propTW_Cold = new StreamWriter(strfile, true);

                // Despite its name, this is the numeric accumulator for the sum of squared
                // deviations, and it later holds the final result.
                double outputString = 0;
                double r2 = 0;
                int missing = 0;
                int avaible = 0;
                foreach (IAfamCutDescription cut in myPropCutTable.Cuts.Cuts)
                {                    
                    IAfamPropertyValue proValue = myPropCutTable[cut, pro];
                    IAfamPropertyValue ppProValue = this.myAssay.CutProperty(pro, cut);                   

                    if (proValue != null && proValue.VType != AfamValueType.avtEmpty)
                    {
                        double vv = -999;
                        if (ppProValue != null && ppProValue.VType != AfamValueType.avtEmpty)
                        {
                            vv = ppProValue.ValueSI;

                            // A raw value of 0 would divide by zero, so the squared absolute
                            // difference is used in that case. Otherwise the deviation is
                            // relative. Trace: raw 10 with computed 11 gives 0.01, and raw 20 with
                            // computed 18 gives 0.01. The sum is 0.02, divided by 2 available
                            // gives 0.01, and the square root is 0.1.
                            if (proValue.ValueSI == 0) r2 = Math.Pow((vv - proValue.ValueSI), 2);
                            else  r2 = Math.Pow((vv - proValue.ValueSI) / proValue.ValueSI, 2);


                            outputString += r2;

                            avaible++;
                        }
                        else
                            missing++;                        
                    }
                }

                // Counts every cut, including those with no raw value, so it can exceed the
                // available plus missing counts.
                int totalpoints = myPropCutTable.Cuts.Cuts.Count();

                // With no usable cut, -1 is written instead of a deviation.
                if (avaible > 0)
                    outputString = Math.Sqrt(outputString / avaible);
                else
                    outputString = -1;

                propTW_Cold.WriteLine(myAssay.Name + " : " + outputString.ToString() + " : " + totalpoints.ToString() + " : "
                    + missing.ToString() );
                propTW_Cold.Close();
                
                lineCount++;
            }
            return result;
        }

        /// <summary>
        /// Compares the weight and volume yields of an IBP-to-36.0 cut with the sums of
        /// MassComposition and VolumeComposition for six listed light components over the whole
        /// crude. It appends both pairs and their match flags to MatchLightEnd.txt. It returns
        /// false on every path; the outcome is only in the file.
        /// </summary>
        public bool WriteMatchLightEnd()
        {
            bool result = false;

            IAfamPropertyInstance spi = this.myAssay.CreatePropertyInstance("CutYieldByWt");
            IAfamPropertyInstance spi1 = this.myAssay.CreatePropertyInstance("CutYieldByVol");
            IAfamCutDescription c = this.myAssay.CreateCut();
            c.Name = "firstcut";
            c.LowerTemperature.ValueSI = AFAMPreDefineValue.IBP;
            c.UpperTemperature.ValueSI = 36.0;
            
            IAfamPropertyValue b = this.myAssay.CutProperty(spi,c);
            IAfamPropertyValue bv = this.myAssay.CutProperty(spi1, c);


            // -999 marks a yield that the assay didn't return as a property value.
            double wt1 = -999;
            if (b != null && b.VType == AfamValueType.avtPropertyValue)
                wt1 = b.ValueSI;

            double vol1 = -999;
            if (bv != null && bv.VType == AfamValueType.avtPropertyValue)
                vol1 = bv.ValueSI;

            IAfamCutDescription cd = this.myAssay.CreateCut();
            cd.Name = "whole";
            cd.LowerTemperature.ValueSI = AFAMPreDefineValue.IBP;
            cd.UpperTemperature.ValueSI = AFAMPreDefineValue.FBP;

            IAfamPropertyInstanceList headspi = this.myAssay.MicroCuts.Properties;
            // Parameters are matched against these names exactly and case-sensitively.
            string[] lnames = new string[] { "METHANE", "ETHANE", "PROPANE", "ISOBUTANE", "N-BUTANE", "ISOPENTANE" };

            double wt = 0;
            double vol = 0;

            for (int j = 0; j < headspi.PropertyInstances.Count(); j++)
            {
                IAfamPropertyInstance pp = headspi.PropertyInstances.ElementAt(j);
                // Instances without a property or parameter are skipped before any member access,
                // which keeps the name checks below from throwing.
                if (pp == null || pp.Property == null || pp.Parameter == null) continue;
                // Only parameters whose VType is avtCutDescription count. Values that don't come
                // back as avtPropertyValue are left out of the sum and add nothing.
                if (pp.Property.Name == "MassComposition" && pp.Parameter.VType == AfamValueType.avtCutDescription && lnames.Contains(pp.Parameter.StringValue))
                {
                    IAfamPropertyValue bp = this.myAssay.CutProperty(pp, cd);
                    if (bp != null && bp.VType == AfamValueType.avtPropertyValue)
                    {
                        double vp = bp.ValueSI;
                        wt += vp;
                    }
                }

                if (pp.Property.Name == "VolumeComposition" && pp.Parameter.VType == AfamValueType.avtCutDescription && lnames.Contains(pp.Parameter.StringValue))
                {
                    IAfamPropertyValue bp = this.myAssay.CutProperty(pp, cd);
                    if (bp != null && bp.VType == AfamValueType.avtPropertyValue)
                    {
                        double vp = bp.ValueSI;
                        vol += vp;
                    }
                }
            }

            // A pair matches when it differs by less than 0.0001. For example, a yield of 10.00005
            // against a sum of 10 matches.
            bool MatchedWT = Math.Abs(wt1 - wt) < 0.0001;
            bool MatchedVol = Math.Abs(vol1 - vol) < 0.0001;

            string strfile = "MatchLightEnd.txt";
            TextWriter propTW_Cold = new StreamWriter(strfile, true);
            propTW_Cold.WriteLine(myAssay.Name + " : " + wt1.ToString() + " : " + wt.ToString() + " : " + MatchedWT.ToString()
                + " : " + vol1.ToString() + " : " + vol.ToString() + " : " + MatchedVol.ToString());
            propTW_Cold.Close();
            return result;
        }

        /// <summary>
        /// Rebuilds a per-assay file in a fixed subfolder of the local application data folder. It
        /// writes a timestamp, the start marker, the description name, the property table and the
        /// end marker. The file name is the assay name trimmed with all spaces removed, so " Heavy
        /// Crude " becomes HeavyCrude.txt.
        /// </summary>
        public bool WritePropertyResult()
        {
            // Creating file in the local application data folder, subfolder PropertyTableResults
            string appDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            
            // The path is joined with backslashes, so it takes Windows-style separators for
            // granted.
            appDataDirectory += "\\BelneLia\\Bravilio Assay Management\\PropertyTableResults"; // Subfolder path
            
            System.IO.Directory.CreateDirectory(appDataDirectory);  // If path doesn't exist, it creates.
            
            string fileFullName = appDataDirectory + "\\" + myAssay.Name.Trim().Replace(" ", "") + ".txt";   // Assay name addition to path.
            
            // Deleting first means each run leaves only the latest output, unlike the append-mode
            // files elsewhere.
            if (System.IO.File.Exists(fileFullName))    // If file already exists, it deletes.
                System.IO.File.Delete(fileFullName);
            
            FileStream propFS = new FileStream(fileFullName, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            
            // The writer wraps the stream, and closing mypropTW below also closes the stream.
            mypropTW = new StreamWriter(propFS);
            
            bool result = true;

            // Time Log
            mypropTW.WriteLine(DateTime.Now);
            
            //write head
            mypropTW.WriteLine("===========StartAssay===========");
            string assayTitleandName = myAssay.Description.Name;
            mypropTW.WriteLine(assayTitleandName);            
            
            // Must run after mypropTW is assigned and before it is closed, because
            // WritePropertyTable writes only through that field.
            WritePropertyTable();
            
            //write end
            mypropTW.WriteLine("===========EndAssay===========");
            mypropTW.Close();

            return result;
        }
        
        /// <summary>
        /// Writes RefSYSPropertyTable in the same layout as the characterization summary, with
        /// empty cells skipped. Rows are labelled by the instance's Description with the row index
        /// appended.
        /// </summary>
        private bool WritePropertyTable()
        {
            bool result = true;
            IAfamPropertiesForCutsTable myPropCutTable = this.myAssay.RefSYSPropertyTable;
            IEnumerable<IAfamPropertyInstance> myPropCutTable_Pro = myPropCutTable.Properties.PropertyInstances;


            mypropTW.WriteLine("==========StartOutputSummary========");
            //write cut name
            string outputString = string.Empty;
            foreach (IAfamCutDescription cut in myPropCutTable.Cuts.Cuts)
            {
                string LBPTString = cut.LowerTemperature.ValueSI.ToString("G4");
                string HBPTString = cut.UpperTemperature.ValueSI.ToString("G4");
                string BPTString = "(" + LBPTString + "~" + HBPTString + "C)";
                string cutNameString = cut.Name + BPTString;
                outputString = outputString + cutNameString + "   ";
            }
            mypropTW.WriteLine(outputString);
            int lineCount = 0;
            foreach (IAfamPropertyInstance pro in myPropCutTable_Pro)
            {                
                string proValueString = string.Empty;
                string proNameString = pro.Description;

                proValueString = proValueString + proNameString + lineCount.ToString() + "     ";
                foreach (IAfamCutDescription cut in myPropCutTable.Cuts.Cuts)
                {
                    IAfamPropertyValue proValue = myPropCutTable[cut, pro];
                    if (proValue != null && proValue.VType != AfamValueType.avtEmpty)
                    {
                        proValueString = proValueString + proValue.ValueSI.ToString("G4") + "    ";
                    }
                }
                mypropTW.WriteLine(proValueString);
                lineCount++;
            }
            mypropTW.WriteLine("==========EndOutputSummary========");

            return result;
        }

        /// <summary>
        /// For each cut of MergedRawData, sums the assay's three ByVol values and, separately, its
        /// three ByWt values. Each flag stays true only if every cut's sum is within 0.5 of 100. It
        /// appends the assay name and both flags to PNA_addup100.txt.
        /// </summary>
        public bool WritePNAInfo()
        {
            bool result = true;
            IAfamPropertiesForCutsTable myPropCutTable = this.myAssay.MergedRawData;
            IEnumerable<IAfamPropertyInstance> myPropCutTable_Pro = myPropCutTable.Properties.PropertyInstances;
            IAfamPropertyInstance pi1 = this.myAssay.CreatePropertyInstance("ParaffinsByVol");
            IAfamPropertyInstance pi2 = this.myAssay.CreatePropertyInstance("NaphthenesByVol");
            IAfamPropertyInstance pi3 = this.myAssay.CreatePropertyInstance("AromByVol");

            IAfamPropertyInstance pi4 = this.myAssay.CreatePropertyInstance("ParaffinsByWt");
            IAfamPropertyInstance pi5 = this.myAssay.CreatePropertyInstance("NaphthenesByWt");
            IAfamPropertyInstance pi6 = this.myAssay.CreatePropertyInstance("AromByWt");


            bool allAddup = true;
            bool allAddupWt = true;

            foreach (IAfamCutDescription cut in myPropCutTable.Cuts.Cuts)
            {
                // Sums restart at zero for each cut. Missing values add nothing, so a cut with no
                // values sums to 0 and clears its flag. With zero cuts, both flags stay true.
                double aaa = 0;
                double aaaWt = 0;

                IAfamPropertyValue proValue = this.myAssay.CutProperty(pi1, cut);
                // Only values whose VType is avtPropertyValue are added.
                if (proValue != null && proValue.VType == AfamValueType.avtPropertyValue)
                    aaa += proValue.ValueSI;
                proValue = this.myAssay.CutProperty(pi2, cut);
                if (proValue != null && proValue.VType == AfamValueType.avtPropertyValue)
                    aaa += proValue.ValueSI;
                proValue = this.myAssay.CutProperty(pi3, cut);
                if (proValue != null && proValue.VType == AfamValueType.avtPropertyValue)
                    aaa += proValue.ValueSI;

                proValue = this.myAssay.CutProperty(pi4, cut);
                if (proValue != null && proValue.VType == AfamValueType.avtPropertyValue)
                    aaaWt += proValue.ValueSI;
                proValue = this.myAssay.CutProperty(pi5, cut);
                if (proValue != null && proValue.VType == AfamValueType.avtPropertyValue)
                    aaaWt += proValue.ValueSI;
                proValue = this.myAssay.CutProperty(pi6, cut);
                if (proValue != null && proValue.VType == AfamValueType.avtPropertyValue)
                    aaaWt += proValue.ValueSI;

                // Trace: 60 + 25 + 14.8 = 99.8 is within tolerance, while 99.4 is off by 0.6 and
                // clears the flag.
                if(Math.Abs(aaa - 100) > 0.5)
                    allAddup = false;
                if(Math.Abs(aaaWt -  100)>0.5)
                    allAddupWt = false;
            }

            string strfile = "PNA_addup100.txt";
            TextWriter propTW_Cold = new StreamWriter(strfile, true);
            propTW_Cold.WriteLine(myAssay.Name + " : " + allAddup.ToString() + " : " + allAddupWt.ToString());
            propTW_Cold.Close();
            
            return result;
        }

    }
}
