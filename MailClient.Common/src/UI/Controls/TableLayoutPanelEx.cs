/*
 * A table layout panel type that adds nothing to its base.
 */
using System.Windows.Forms;

namespace MailClient.Common.UI.Controls;

public class TableLayoutPanelEx : TableLayoutPanel
{
}
