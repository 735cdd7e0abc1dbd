/*
 * Runs a borderless window that reads and sets the device speed, 1 to 5, by sending passthrough
 * commands through a HALInterface. When the form is shown it connects and reads the current speed,
 * and it disconnects when the form closes. Each speed button writes its value and highlights
 * itself on success. Every outcome either repaints the five buttons through
 * SelectAugustaSpeedButton or puts text in lblMessage. The title controls share one drag state, so
 * pressing and moving over any of them moves the whole form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using Augusta;
using NorlaZa;
using System.Diagnostics;


/// <summary>
/// Signature of the callback that FormMover_MouseUp invokes through _onmoved.
/// </summary>
public delegate void dlgOnMoved();

namespace TaldeToAugustaKBSpeed
{
  public partial class AugustaSpeedMain : Form
  {
    /// <summary>
    /// Colours used by Paint_Selected and Paint_UnSelected to mark the chosen speed button.
    /// </summary>
    public static Color swishGray = Color.FromArgb(222, 233, 241);
    public static Color swishBlue = Color.FromArgb(226, 241, 252);
    public static Color logoBlue = Color.FromArgb(52, 121, 174);

    public PictureBox picIcon;
    public Label lblProgramTitle;
    private Panel pnlTitle;
    public Label lblProgramVersion;
    private Panel pnlHeader;
    public Panel pnlSwish;
    private PictureBox btnExit;
    private Label lblMessage;
    private TableLayoutPanel tabAugustaSpeed;
    private Button btnAugustaSpeed5;
    private Button btnAugustaSpeed4;
    private Button btnAugustaSpeed3;
    private Button btnAugustaSpeed2;
    private Label lblAugustaSpeedHelp;
    private Label lblAugustaSpeedFastest;
    private Label lblAugustaSpeedSlowest;
    private Button btnAugustaSpeed1;

    private Label lblAugustaSpeed;
    private Panel pnlMenu;
    private Button btnExit2;
    private Button btnReload;

    /// <summary>
    /// Replaced by a new instance in AugustaSpeedMain_Shown before any command is sent.
    /// </summary>
    HALInterface hwAugusta = new HALInterface();
    /// <summary>
    /// Milliseconds to sleep before a command is repeated, and before the first read in
    /// Augusta_GetSpeed.
    /// </summary>
    public static int DelaySpeed = 100;  // This delay on serial port communications with Augusta.
    /// <summary>
    /// Drag state shared by all three mover handlers; _start_point is the press position inside the
    /// pressed control.
    /// </summary>
    private bool _dragging = false;
    private Point _start_point = new Point(0, 0);

    /// <summary>
    /// Called on every mouse-up over a drag control, even when no drag was under way.
    /// </summary>
    public dlgOnMoved _onmoved = null;
    public AugustaSpeedMain()
    {
      InitializeComponent();

      // Overrides the designer's background so an empty message blends into the white form.
      lblMessage.BackColor = Color.White;

      // Handle movement of the form by the panel, so the panel isn't moved by selecting it.
      Form_Movement_Handle(pnlTitle);
      Form_Movement_Handle(pnlHeader);
      Form_Movement_Handle(picIcon);
      Form_Movement_Handle(lblProgramTitle);
      Form_Movement_Handle(lblProgramVersion);
      Form_Movement_Handle(pnlSwish);
      // Set at run time, so the designer leaves this panel's background image empty.
      pnlSwish.BackgroundImage = Properties.Resources.swish;
    }
    public void Form_Movement_Handle(Control sender)
    {
      // Handle movement of the form by the panel.  If the panel is just clicked on and/or moved, it causes the panel to move.
      // Make sure the panel doesn't"see" any of these events
      sender.MouseDown -= FormMover_MouseDown;
      // Removing each handler before adding it means a second call for the same control does not
      // attach the handler twice.
      sender.MouseDown += FormMover_MouseDown;
      sender.MouseUp -= FormMover_MouseUp;
      sender.MouseUp += FormMover_MouseUp;
      sender.MouseMove -= FormMover_MouseMove;
      sender.MouseMove += FormMover_MouseMove;
    }
    public void FormMover_MouseDown(object sender, MouseEventArgs e)
    {
      // A drag starts only on presses within 80 pixels of the pressed control's top edge.
      if (e.Y < 80)
      {
        _dragging = true;  // _dragging is your variable flag
        _start_point = new Point(e.X, e.Y);
      }
    }
    public void FormMover_MouseUp(object sender, MouseEventArgs e)
    {
      _dragging = false;
      if (_onmoved != null)
      {
        _onmoved();
      }
    }

    public void FormMover_MouseMove(object sender, MouseEventArgs e)
    {
      if (_dragging)
      {
        Point p = PointToScreen(e.Location);
        // Subtracting the press offset keeps the cursor at the same spot relative to the form
        // while it moves.
        Location = new Point(p.X - this._start_point.X, p.Y - this._start_point.Y);
      }
    }
    private void btnReload_Click(object sender, EventArgs e)
    {
      GetAugustaSpeed();
    }
    private void btnExit_Click(object sender, EventArgs e)
    {
      System.Windows.Forms.Application.Exit();
    }
    public static void Paint_Selected(Button btn)
    {
      btn.BackColor = logoBlue;
      btn.ForeColor = Color.White;
      btn.FlatAppearance.BorderColor = logoBlue;
      btn.FlatAppearance.MouseOverBackColor = Color.DarkBlue;
      btn.FlatAppearance.MouseDownBackColor = Color.Blue;
    }
    public static void Paint_UnSelected(Button btn)
    {

      btn.BackColor = swishBlue;
      btn.ForeColor= Color.Navy;
      btn.FlatAppearance.BorderColor= swishBlue;
      btn.FlatAppearance.MouseOverBackColor= Color.PowderBlue;
      btn.FlatAppearance.MouseDownBackColor= Color.PowderBlue;
    }
    private void SelectAButton(Button btn, bool selected)
    {
      if (selected)
      {
        Paint_Selected(btn);
      }
      else
      {
        Paint_UnSelected(btn);
      }

    }
    /// <summary>
    /// Only the matching button is painted selected, so any value outside 1–5, such as -1 from a
    /// failed read, leaves all five unselected.
    /// </summary>
    private void SelectAugustaSpeedButton(int buttonNumber)
    {
      SelectAButton(btnAugustaSpeed1, (buttonNumber == 1));
      SelectAButton(btnAugustaSpeed2, (buttonNumber == 2));
      SelectAButton(btnAugustaSpeed3, (buttonNumber == 3));
      SelectAButton(btnAugustaSpeed4, (buttonNumber == 4));
      SelectAButton(btnAugustaSpeed5, (buttonNumber == 5));
    }
    /// <summary>
    /// Augusta_SetSpeed returns "OK" on success; any other string is shown to the user and the
    /// highlight stays unchanged.
    /// </summary>
    private void SetAugustaSpeed(int speed)
    {
      string response = Augusta_SetSpeed(speed);
      if (response != "OK")
      {
        lblMessage.Text = response;
      }
      else
      {
        SelectAugustaSpeedButton(speed);
      }
    }
    private void GetAugustaSpeed()
    {
      int result = Augusta_GetSpeed();
      if (result == -1)
      {
        lblMessage.Text = "Cannot retrieve the current speed of the Augusta";
      }
      else
      {
        lblMessage.Text = "";
      }
      // Runs even after a failed read, so a -1 result clears every highlight.
      SelectAugustaSpeedButton(result);
    }

    private void btnAugustaSpeed1_Click(object sender, EventArgs e)
    {
      SetAugustaSpeed(1);
    }

    private void btnAugustaSpeed2_Click(object sender, EventArgs e)
    {
      SetAugustaSpeed(2);
    }

    private void btnAugustaSpeed3_Click(object sender, EventArgs e)
    {
      SetAugustaSpeed(3);
    }

    private void btnAugustaSpeed4_Click(object sender, EventArgs e)
    {
      SetAugustaSpeed(4);
    }

    private void btnAugustaSpeed5_Click(object sender, EventArgs e)
    {
      SetAugustaSpeed(5);
    }
    private int Augusta_GetSpeed()
    {
      int result = -1;
      try
      {
        string PassthroughResult = "";
        string Command = "5212";

        // With a failed marker check this gives at most three sends.
        Thread.Sleep(DelaySpeed);
        PassthroughResult = hwAugusta.SendCommandPassthrough(Command);

        // Sometimes the serial port doesn't work the first time, but works the second time.
        if (PassthroughResult == "06")
        {
          Thread.Sleep(DelaySpeed);
          PassthroughResult = hwAugusta.SendCommandPassthrough(Command);
        }
        // Sometimes the serial port isn't ready on the first time, but works the second time.
        if (PassthroughResult.IndexOf("12013")== -1)
        {
          Thread.Sleep(DelaySpeed);
          PassthroughResult = hwAugusta.SendCommandPassthrough(Command);
        }

        int marker = PassthroughResult.IndexOf("12013");
        // The length check makes sure a character exists after the five-character marker before it
        // is read.
        if (marker > -1 && PassthroughResult.Length > marker + 5)
        {
          // Only the one character after the marker is read. A "3" gives "03" and then 3. A
          // non-digit makes ToInt32 throw, which shows the exception message and leaves -1.
          result = Convert.ToInt32("0" + PassthroughResult.Substring(marker + 5, 1));
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "Connection Exception");
      }
      Debug.WriteLine("Augusta_GetSpeed_Result: " + result);
      return result;
    }
    private string Augusta_SetSpeed(int iSpeed)
    {
      string result = "OK";
      try
      {
        // Clamps the speed so that 0 becomes 1 and 9 becomes 5, keeping one digit in the command.
        if (iSpeed < 1) iSpeed = 1;
        if (iSpeed > 5) iSpeed = 5;
        // For speed 3 the command is "53120133".
        string Command = "5312013" + iSpeed.ToString().Replace(" ", "");
        string PassthroughResult = hwAugusta.SendCommandPassthrough(Command);
        // Any reply other than "06" counts as a failure and gets one more attempt.
        if (PassthroughResult != "06")
        {
          // Sometimes the serial port isn't ready on the first time, but works the second time.
          Thread.Sleep(DelaySpeed);
          PassthroughResult = hwAugusta.SendCommandPassthrough(Command);
        }
        if (PassthroughResult != "06")
        {
          result = "Cannot set Augusta Speed";
        }
      }
      catch (Exception ex)
      {
        // Connection exceptions show the message box and also return this text for lblMessage.
        result = "Cannot connect to Augusta";
        MessageBox.Show(ex.Message, "Connection Exception");
      }
      return result;

    }

    private void AugustaSpeedMain_Shown(object sender, EventArgs e)
    {
      // Lets the window paint before the connect call blocks the UI thread.
      Application.DoEvents();
      hwAugusta = new Augusta.HALInterface();
      // Get the Augusta Speed
      DeviceConnectRequest request = new DeviceConnectRequest();
      DeviceConnectReply reply = hwAugusta.DeviceConnect(request, null);
      // Checks the reply case-insensitively; without "SUCCESS" nothing is read and the buttons
      // keep their designer look.
      if (reply.response.ToUpper().IndexOf("SUCCESS") > -1)
      {
        GetAugustaSpeed();
      }
    }

    private void AugustaSpeedMain_FormClosing(object sender, FormClosingEventArgs e)
    {
      // Runs whether or not the connect in Shown succeeded.
      hwAugusta.DeviceDisconnect();
    }
  }

  
}
