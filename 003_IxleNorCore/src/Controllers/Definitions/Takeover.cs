/*
 * the takeover options a control may use: Jump or Pickup.
 */
using IxleNor.Core.Controls;

namespace IxleNor.Core.Controllers.Definitions;

public enum Takeover { Jump, Pickup }
