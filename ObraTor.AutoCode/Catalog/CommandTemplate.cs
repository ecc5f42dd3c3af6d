/*
 * Reads one XML template file into an ElementCommands list with XmlSerializer, checks every
 * command for its required attributes, and hands out one TemplateWrapper per command as ICommand.
 * Load clears all earlier state first, so one instance can be reloaded with another file. Failures
 * are kept twice: a short ErrorText, and an ErrorTextEx that adds the file name and, for
 * exceptions, the full exception text; HasErrors just tests ErrorText.
 */
namespace ObraTor.AutoCode.Catalog
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Xml.Schema;
  using System.Xml.Serialization;
  
  using EnvDTE;

  using ObraTor.AutoCode.Commands;
  using ObraTor.AutoCode.Templates;

	public class CommandTemplate : ICommandFile
	{
    private string _fileName;
    private ElementCommands _elemCommands;
    private ICommand[] _commands = null;

    private string _errorText = null;
    private string _errorTextEx = null;

    public string FileName
    {
      get
      {
        return _fileName;
      }
    }

    /// <summary>
    /// Returns true only when the file exists, deserializes and passes Validate; every other path
    /// sets both error texts and returns false.
    /// </summary>
    public bool Load(string fileName)
    {
        _fileName = fileName;
        _elemCommands = null;
        _commands = null;

        _errorText = null;
        _errorTextEx = null;

        // Declared outside the try so the finally block can close it whether deserializing
        // succeeds or throws.
        StreamReader reader = null;

        if (File.Exists(_fileName))
        {
            try
            {
                reader = new StreamReader(_fileName);
                XmlSerializer serial = new XmlSerializer(typeof(ElementCommands));
                _elemCommands = serial.Deserialize(reader) as ElementCommands;

                _errorText = Validate();
                if (!String.IsNullOrEmpty(_errorText))
                {
                    _errorTextEx = String.Format("Error loading template '{0}'\r\n  {1}\r\n", fileName, _errorText);
                }

                return !HasErrors;
            }
            catch (Exception ex)
            {
                // Any exception from opening, deserializing or validating ends here, and control
                // falls through to the final return false.
                _errorText = String.Format("{0}\r\n", ex.Message);
                _errorTextEx = String.Format("Error loading template '{0}'\r\n  {1}\r\n{2}\r\n", fileName, ex.Message, ex);
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }
        else
        {
            // The short text carries no file name; only ErrorTextEx names the file.
            _errorText = String.Format("File not found.\r\n", fileName);
            _errorTextEx = String.Format("Error loading template '{0}'\r\n  File not found.\r\n", fileName);
        }

        return false;
    }

    /// <summary>
    /// Concatenates each failing command's message with no separator, so two bad commands give one
    /// string holding both messages back to back; returns null when every command passes.
    /// </summary>
    private string Validate()
    {
        string error = null;

        foreach (ElementCommand elemCommand in _elemCommands)
        {
            String elemError = Validate(elemCommand);
            if (elemError != null)
            {
                error += elemError;
            }
        }

        return error;
    }

    /// <summary>
    /// Reports only the first missing item per command, checked in this order: name, shortcut,
    /// language.
    /// </summary>
    private string Validate(ElementCommand elemCommand)
    {
        if (elemCommand.Name == null)
        {
            return "Missing 'name' attribute in Command element in template.";
        }

        if (elemCommand.CommandBehavior.CommandLine.Shortcut == null)
        {
            return String.Format("Missing 'shortcut' attribute in CommandLine element in '{0}' template.", elemCommand.Name);
        }

        if (elemCommand.CommandCode.Language == null)
        {
            return String.Format("Missing 'language' attribute in element CommandCode in '{0}' template.", elemCommand.Name);
        }

        return null;
    }

    /// <summary>
    /// Builds the wrappers on the first call and returns the cached array afterwards. It needs only
    /// a deserialized list, whether or not validation reported errors; each wrapper runs its own
    /// TemplateBuilder in Load. Returns null if nothing was deserialized.
    /// </summary>
    public ICommand[] GetCommands()
  {
    if (_commands == null && _elemCommands != null)
    {
        List<ICommand> list = new List<ICommand>();

        foreach (ElementCommand elemCommand in _elemCommands)
        {
            TemplateWrapper wrapper = new TemplateWrapper();
            wrapper.Load(elemCommand);
            list.Add(wrapper);
        }

        _commands = list.ToArray();
    }
    return _commands;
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
	}
}
