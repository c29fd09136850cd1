namespace HTSHelper
{
  /// <summary>
  /// Callbacks the processing code uses to report progress, ask questions and show errors.
  /// </summary>
  abstract class UserInterface
  {
    // Run message loop
    public abstract void Run();

    // Abandon message loop
    public abstract void Abort();

    // Write text
    public abstract void LogWrite(string Text);

    // Write line and move to next
    public abstract void LogWriteLine(string Text);

    // YesNo warning dialog box 
    public abstract bool Warning(string Text);

    // Error dialog message
    public abstract void Error(string Text);
  }
}
