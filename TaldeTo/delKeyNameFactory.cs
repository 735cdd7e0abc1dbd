using System.Collections.Generic;

namespace TaldeTo {
  // Gives ValidatedDictionary the list of key names for one of its rules (allowed or forbidden keys).
  public delegate List<string> delKeyNameFactory();
}
