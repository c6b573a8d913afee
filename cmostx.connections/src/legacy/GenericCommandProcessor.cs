/*
 * Handles a pre-simulation command that works on the dataset in place. The only output it expects
 * is the dataset path itself. It never uses the temporary folder, and it neither prepares nor
 * postprocesses any files.
 */
namespace cmostx.connections.legacy
{
    using cmostx.connections.shared;

    public class GenericCommandProcessor : PreSimCommandProcessor
    {
        public GenericCommandProcessor(PreSimulationCommand theCommand, DerivedCaseInstructions instructions,
            string datFullPath)
            : base(theCommand, instructions, datFullPath)
        {
            myFilesIntendToGenerate.Clear();
            myFilesIntendToGenerate.Add(datFullPath);
        }

        public override bool RuninTmpFolder
        {
            get
            {
                return false;
            }
        }

        public override void PrepareFiles()
        {
        }

        public override void PostprocessFiles()
        {
        }
    }
}
