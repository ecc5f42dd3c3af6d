/*
 * Represents template script text as a TemplateCode element, passing the element type and text
 * unchanged to its base.
 */
namespace ObraTor.AutoCode.CodeGeneration.Parser
{
    public class TemplateScript : TemplateCode
    {
        public TemplateScript(TemplateElementType elementType, string text) 
            :base(elementType,text)
        {


        }
    }
}
