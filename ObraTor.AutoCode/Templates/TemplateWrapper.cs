/*
 * Adapts one ElementCommand from a template to ICommand. Load turns the element into a CodeBuilder
 * through TemplateBuilder; the first read of Command then compiles that code with
 * TemplateCompiler, loads the result through CommandAssembly and keeps the first command it
 * yields, which does the real querying and executing. QueryHandle first runs cheap checks from the
 * template's behavior settings, so a command whose shortcut, document, selection or extension
 * doesn't match is never compiled. Initialize and SetContext only store values, so Initialize must
 * precede the first compile and SetContext must precede QueryHandle; errors from any stage end up
 * in ErrorText, ErrorTextEx and Response.
 */
using System;
using EnvDTE;
using EnvDTE80;
using System.Diagnostics;

using ObraTor.AutoCode.Commands;
using ObraTor.AutoCode.Catalog;
using ObraTor.AutoCode.CodeGeneration;

namespace ObraTor.AutoCode.Templates
{
    public class TemplateWrapper: ICommand
  {
    private ElementCommand _elemCommand = null;

    private CodeBuilder _codeBuilder = null;

    private ICommand _command = null;
    private DTE2 _dte = null;
    private AddIn _instance = null;
    private OutputWindowPane _outputWindow = null;
    private ICommandContext _context = null;

    private bool _compiled = false;

    private string _errorText = null;
    private string _errorTextEx = null;

    public TemplateWrapper()
    {
    }

    /// <summary>
    /// Clears the error texts, then builds; on failure the builder's texts are copied and a new
    /// wrapper's CodeBuilder stays null, which makes EnsureCompiled return false and SourceCode
    /// return its fixed message.
    /// </summary>
    public void Load(ElementCommand elemCommand)
    {
        _errorText = null;
        _errorTextEx = null;

        _elemCommand = elemCommand;
        TemplateBuilder builder = new TemplateBuilder(_elemCommand);
        if (builder.Build())
        {
            _codeBuilder = builder.CodeBuilder;
        }
        else
        {
            _errorText = builder.ErrorText;
            _errorTextEx = builder.ErrorTextEx;
        }
    }

    public CodeBuilder CodeBuilder
    {
        get
        {
            return _codeBuilder;
        }
    }

    /// <summary>
    /// The first read compiles; after a failed compile it keeps returning null without retrying.
    /// </summary>
    public ICommand Command
    {
        get
        {
            if (_command == null) EnsureCompiled();
            return _command;
        }
    }

    /// <summary>
    /// These properties read straight from the loaded element, so they throw if Load was never
    /// called.
    /// </summary>
    public string Name
    {
        get
        {
            return _elemCommand.Name;
        }
    }

    public int Priority
    {
        get
        {
            return _elemCommand.Priority;
        }
    }

    public string Description
    {
        get
        {
            return _elemCommand.CommandInfo.Description;
        }
    }

    public string Usage
    {
        get
        {
            return _elemCommand.CommandInfo.Usage;
        }
    }

    public virtual string LanguageCategory
    {
        get
        {
            return _elemCommand.CommandInfo.LanguageCategory;
        }
    }

    public string Category
    {
        get
        {
            return _elemCommand.CommandInfo.Category;
        }
    }

    public string HelpUrl
    {
        get
        {
            return _elemCommand.CommandInfo.HelpUrl;
        }
    }

    public string Author
    {
        get
        {
            return _elemCommand.CommandInfo.Author;
        }
    }

    public string Shortcut
    {
        get
        {
            return _elemCommand.CommandBehavior.CommandLine.Shortcut;
        }
    }

    public int Timeout
    {
        get
        {
            return _elemCommand.CommandBehavior.Execution.Timeout;
        }
    }

    public bool Debug
    {
        get
        {
            return _elemCommand.CommandBehavior.Execution.Debug;
        }
    }

    /// <summary>
    /// _compiled is set before compiling, so compiling happens at most once per wrapper and a
    /// failure is not retried. With no CodeBuilder it returns false and leaves the build errors
    /// from Load in place.
    /// </summary>
    public bool EnsureCompiled()
    {
        if (!_compiled && CodeBuilder != null)
        {
            _compiled = true;
            TemplateCompiler compiler = new TemplateCompiler(_elemCommand.CommandCode.Language);
            if (compiler.Compile(CodeBuilder.CodeUnit))
            {
                CommandAssembly cmdAssembly = new CommandAssembly();
                if (cmdAssembly.Load(compiler.Assembly))
                {
                    ICommand[] commands = cmdAssembly.GetCommands();
                    if (commands != null && commands.Length > 0)
                    {
                        // Only the first command of the compiled assembly is used; it is
                        // initialized with the DTE, add-in and output pane that Initialize had
                        // stored by this moment.
                        _command = commands[0];
                        _command.Initialize(_dte, _instance, _outputWindow);
                        return true;
                    }
                }

                // Reached when the assembly fails to load or yields no command.
                _errorText = cmdAssembly.ErrorText;
                _errorTextEx = cmdAssembly.ErrorTextEx;
            }
            else
            {
                _errorText = compiler.ErrorText;
                _errorTextEx = compiler.ErrorTextEx;
            }
        }
        
        return _command != null;
    }

    public bool HasErrors
    {
        get
        {
            return !String.IsNullOrEmpty(_errorText);
        }
    }

    public string ErrorText
    {
        get
        {
            return _errorText;
        }
    }

    public string ErrorTextEx
    {
        get
        {
            return _errorTextEx;
        }
    }

    public string SourceCode
    {
        get
        {
            // A failed build leaves no CodeBuilder, so there is no source to show.
            return CodeBuilder != null ? CodeBuilder.GenerateCode(_elemCommand.CommandCode.Language) : "Source code not available.";
        }
    }

    #region ICommand Members

    /// <summary>
    /// Only stores the values; a command compiled earlier is not re-initialized with them.
    /// </summary>
    public void Initialize(DTE2 dte, AddIn instance, OutputWindowPane outputWindow)
    {
        _dte = dte;
        _instance = instance;
        _outputWindow = outputWindow;
    }

    public void SetContext(ICommandContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Returns false if the template's own checks fail. Otherwise, when a CodeBuilder exists, it
    /// compiles on first need and lets the compiled command decide with the current context. With
    /// no CodeBuilder, or after a failed compile, a passing pre-check alone returns true, leaving
    /// Execute to do nothing and Response to report the error.
    /// </summary>
    public bool QueryHandle()
    {
        bool canHandle = PreQueryHandle();

        if (canHandle && CodeBuilder != null && Command != null)
        {
            Command.SetContext(_context);
            canHandle = Command.QueryHandle();
        }

        return canHandle;
    }

    /// <summary>
    /// Checks run in the order shortcut, document, selection, extension, stopping at the first
    /// failure; SetContext must have been called, since _context is dereferenced without a check.
    /// </summary>
    private bool PreQueryHandle()
    {
        if (!MatchShortcut()) return false;

        bool requiresDocument = _elemCommand.CommandBehavior.ActiveDocument.Required;
        if (requiresDocument && _context.CurrentDocument == null) return false;

        bool requiresSelection = _elemCommand.CommandBehavior.ActiveDocument.RequiresSelection;
        if (requiresSelection)
        {
            if (_context.CurrentSelection == null || String.IsNullOrEmpty(_context.CurrentSelection.Text))
            {
                return false;
            }
        }

        string extensions = _elemCommand.CommandBehavior.ActiveDocument.Extensions;
        if (extensions == "*") return true;

        // Parts are not trimmed, so "cs; vb" holds " vb" with a leading space, which never equals
        // "vb".
        string[] sarrayExtensions = extensions.Split(';');
        string ctxExtension = _context.DocumentExtension;
        foreach (string sext in sarrayExtensions)
        {
            if (String.Compare(ctxExtension, sext, true) == 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Compares ignoring case, so shortcut "Prop" matches a typed "prop".
    /// </summary>
    private bool MatchShortcut()
    {
        string shortcut = _elemCommand.CommandBehavior.CommandLine.Shortcut;

        if (_elemCommand.CommandBehavior.CommandLine.ShortcutIsFirst)
        {
            return String.Compare(_context.FirstWord, shortcut, true) == 0;
        }
        else
        {
            return String.Compare(_context.LastWord, shortcut, true) == 0;
        }
    }

    /// <summary>
    /// Does nothing when there are errors or no compiled command; callers find out through
    /// Response.
    /// </summary>
    public void Execute(string commandArgs)
    {
        if (!HasErrors && Command != null)
        {
            Command.Execute(commandArgs);
        }
    }

    public ICommandResponse Response
    {
        get
        {
            if (!HasErrors && Command != null)
            {
                return Command.Response;
            }
            else
            {
                // Stands in for the missing command with a failed response carrying this wrapper's
                // error texts, which are null if no stage recorded an error.
                ICommandResponse commandResponse = new CommandResponse(false);
                commandResponse.ErrorText = _errorText;
                commandResponse.ErrorTextEx = _errorTextEx;
                return commandResponse;
            }
        }
    }

    #endregion
  }
}
