/*
 * Names the kinds of template element, each with a fixed numeric value.
 */
namespace ObraTor.AutoCode.CodeGeneration.Parser
{
	public enum TemplateElementType
	{
		Directive = 0,
		Code = 1,
		Eval = 2,
		Literal = 3,
		LiteralNL = 4,
		Script = 5,
		Template = 6
	}
}
