/*
 * Holds the resource names of the PDF templates for left-arm ABI, right-arm BP and ECG, all under
 * the en_US folder.
 */
namespace WPFPrintLibrary
{
    public static partial class Resources
    {
        public static string ABI_Left_Template = "PDFGeneratorLibrary.Templates.en_US.ABI_Left_Arm.pdf";
        public static string BP_Right_Template = "PDFGeneratorLibrary.Templates.en_US.BP_Right_Arm.pdf";
        public static string ECG_Template = "PDFGeneratorLibrary.Templates.en_US.ECG.pdf";
    }
}
