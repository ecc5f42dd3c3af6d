/*
 * Mutable result that a command fills during Execute: whether it was handled, an optional return
 * value, and short and detailed error text. HasErrors depends only on the short text.
 */
namespace ObraTor.AutoCode.Commands
{
	public class CommandResponse : ICommandResponse
	{
		private bool _handled;
		private object _returnValue;
		private string _errorText;
		private string _errorTextEx;

		/// <summary>
		/// Parameterless construction marks the response as handled, with an empty-string return
		/// value.
		/// </summary>
		public CommandResponse()
			: this(true)
		{
		}
		
		public CommandResponse(bool handled)
		{
			_handled = handled;
			_returnValue = string.Empty;
			_errorText = string.Empty;
			_errorTextEx = string.Empty;
		}
		
		public bool Handled
		{
			get { return _handled; }
			set { _handled = value; }
		}
    		  		
		public object ReturnValue
		{
			get { return _returnValue; }
			set { _returnValue = value; }
		}
		
		/// <summary>
		/// Resets only the two error texts; Handled and ReturnValue keep their values.
		/// </summary>
		public void Clear()
		{
			_errorText = string.Empty;
			_errorTextEx = string.Empty;
		}
		    	
    	public bool HasErrors
    	{
    		get { return !string.IsNullOrEmpty(_errorText); }
    	}
    	
    	public string ErrorText
    	{
    		get { return _errorText; }
    		set { _errorText = value; }
    	}
    	
    	public string ErrorTextEx
    	{
    		get { return _errorTextEx; }
    		set { _errorTextEx = value; }
    	}
	}
}
