/*
 * Builds a Job from LST text: the parsed NC configuration fills an OpTreeBuilder, whose main block
 * becomes the sheet's workitem, and the configuration's punches, program listings, tables and unit
 * and measuring flags are returned alongside it. InitOpTree has to run before the main block is
 * read. A missing sheet size stops the build, while a missing or empty main program is replaced by
 * a single-op block.
 */
namespace LSTParser;

using System.IO;
using System.Windows;

    public static class JobUtil2
    {
        public static Job CreateJob(string lstContent, out List<Tuple<string, bool, bool, List<string>>> programs, out List<LstTable> tables, out bool isInch, out bool iSheetMeasure, out bool iMainPrgAbsolute)
        {
            NcConfig ncConfig = NcConfig.Create(lstContent);

            var treeBuilder = new OpTreeBuilder();
            Logger logger = new Logger();
            ncConfig.InitOpTree(treeBuilder, logger);

            iMainPrgAbsolute = ncConfig.IsMainPrgAbsolute;

            double measuredSheetX = ncConfig.SheetX;
            double measuredSheetY = ncConfig.SheetY;
            // Sheet X and Y are NaN when absent, and either one missing throws; Z later falls back
            // to 0 instead.
            if (double.IsNaN(measuredSheetX) || double.IsNaN(measuredSheetY))
                throw new FileFormatException("Missing sheet size");

            HeadOpBlock mainBlock = treeBuilder.ReconstructedMainBlock;
            if (mainBlock == null || mainBlock.HeadOps.Count == 0)
            {
                mainBlock = new HeadOpBlock(ncConfig.MainProgramName, new List<HeadOp>() { HeadOpUnit.CreateLinearToOp(new Point(0, 0), false, false, false, 0, 0) }, 0, null, null, null);
            }

            // Runs before the block is used so every op has an absolute line base across nested
            // references.
            mainBlock.InitLineBase();

            Sheet sheet = new Sheet(measuredSheetX, measuredSheetY, double.IsNaN(ncConfig.SheetZ) ? 0 : ncConfig.SheetZ);

            programs = ncConfig.GetNcPrgListings();

            Workitem workItem = new Workitem(sheet, mainBlock);

            Job job = new Job(workItem);
            job.SetZeroOffset(ncConfig.ZeroPointX);

            foreach (string punchId in ncConfig.GetPunchIds())
            {
                int punchType;
                List<float> punchData = ncConfig.GetPunchParametersF(punchId, out punchType);
                // Punches with parameters become StdPunch; those without become CustomPunch with
                // no data.
                if (punchData.Any())
                    job.AddPunch(new StdPunch(punchId, punchType, punchData));
                else
                    job.AddPunch(new CustomPunch(punchId, null));
            }

            tables = ncConfig.GetTables();

            isInch = ncConfig.UsesInch;
            iSheetMeasure = ncConfig.MeasureSheetPosition;

            return job;
        }

        /// <summary>
        /// Discards every message, so nothing InitOpTree logs is reported.
        /// </summary>
        private class Logger : ILogger
        {
            public void Error(string msg)
            {
            }

            public void Error(string msgFmt, params object[] args)
            {
            }

            public void Info(string msg)
            {
            }

            public void Info(string msgFmt, params object[] args)
            {
            }

            public void Warn(string msg)
            {
            }

            public void Warn(string msgFmt, params object[] args)
            {
            }
        }
    }
