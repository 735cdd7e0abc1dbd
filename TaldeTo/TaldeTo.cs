namespace TaldeTo {
  // The gateway's addresses and the debug switch that Login, Transact, Reports, Sessions and Images share
  // through their Parent. No address is built in: the caller sets them (e.g. the gateway stand-in's URL).
  public class TaldeTo {
    /// <summary>
    /// Both are empty until the caller sets them; nothing here supplies a fallback.
    /// </summary>
    public string transURL = "";
    public string statsURL = "";
    public bool debug = false;
  }
}
