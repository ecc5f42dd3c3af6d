/*
 * Exercises CommandTemplate loading of Property.autox and TemplateDirective parsing. A clean load
 * gives one command whose generated source holds the expected C# lines. An extra Code element must
 * not drop the codes after it, a malformed directive must end with an error, and a missing
 * shortcut attribute makes Load fail.
 */
using System.IO;
using System.Threading.Tasks;
using ObraTor.AutoCode.Catalog;
using ObraTor.AutoCode.CodeGeneration.Parser;
using ObraTor.AutoCode.Commands;
using ObraTor.AutoCode.Templates;
using Xunit;

namespace ObraTor.AutoCode.Tests
{
	public class TemplateTests
	{
		[Fact]
		public void TemplateBuildsCommandClassFromItsText()
		{
			CommandTemplate template = new CommandTemplate();
			// Passing ErrorTextEx as the assertion message shows the template's error details when
			// loading fails.
			Assert.True(template.Load(Path.Combine("Commands", "Property.autox")), template.ErrorTextEx);

			// Assert.Single checks that exactly one command was produced and returns it.
			ICommand command = Assert.Single(template.GetCommands());
			Assert.False(command.HasErrors, command.ErrorTextEx);
			Assert.Equal("Property", command.Name);
			Assert.Equal(50, command.Priority);

			string source = command.SourceCode;
			Assert.Contains("class PropertyCommand : CommandBase", source);
			Assert.Contains("string field = \"_\" + args[1];", source);
			Assert.Contains("output.Write(\"private \");", source);
			Assert.Contains("output.Write( args[0] );", source);
			Assert.Contains("output.Write(ToPascalCase(args[1]));", source);
			Assert.Contains("InsertBlockNoFormat(codePoint, text)", source);
		}

		[Fact]
		public void EmptyCodeElementWithAttributesKeepsTheCodesAfterIt()
		{
			string file = Path.GetTempFileName() + ".autox";
			// Inserts a self-closing Code element right after the opening Codes tag, so it comes
			// before the file's own codes; the assertion below shows those later codes still reach
			// the generated source.
			File.WriteAllText(file, File.ReadAllText(Path.Combine("Commands", "Property.autox")).Replace("<Codes>", "<Codes><Code id=\"Blank\" codeElement=\"Selection\" />"));

			CommandTemplate template = new CommandTemplate();
			Assert.True(template.Load(file), template.ErrorTextEx);
			Assert.Contains("output.Write(\"private \");", Assert.Single(template.GetCommands()).SourceCode);
		}

		[Fact]
		public void DirectiveWithStrayEqualsSignReportsItAndEnds()
		{
			TemplateDirective directive = null;
			// Parsing runs on a task with a 5000 ms wait, so a parse that never ends fails the
			// test instead of hanging it; the stray equals sign between the two properties is the
			// input under test.
			Assert.True(Task.Run(() => directive = new TemplateDirective(TemplateElementType.Directive, "template language=\"C#\" = debug=\"true\"")).Wait(5000));
			Assert.Equal("Wrong directive property", directive.ErrorMessage);
		}

		[Fact]
		public void TemplateWithoutShortcutReportsIt()
		{
			string file = Path.GetTempFileName() + ".autox";
			File.WriteAllText(file, File.ReadAllText(Path.Combine("Commands", "Property.autox")).Replace(" shortcut=\"prop\"", ""));

			CommandTemplate template = new CommandTemplate();
			Assert.False(template.Load(file));
			Assert.True(template.HasErrors);
			Assert.Contains("Missing 'shortcut' attribute in CommandLine element in 'Property' template.", template.ErrorText);
		}
	}
}
