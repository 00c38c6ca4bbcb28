/*
 * Shows the details of an existing license, or collects a serial, name and email to register one,
 * with renew, release and details actions on a menu. Each static Run overload builds the window,
 * may prefill it, shows it modally and returns miOK. On Loaded, Refresh reads the license file
 * into mLic and fills the fields, and then UpdateLabels picks the registered or the unregistered
 * wording. When register, renew or release fails and a ping also fails, an offline link appears;
 * OfflineCmd, set by those paths, decides what its email says and attaches. All messages share one
 * label through the Error and Msg setters, and Msg schedules a delayed erase that is cancelled
 * when the window closes.
 */
using System.Windows;

namespace Locking.UI;

/// <summary> Register this instance of the application for the first time.
/// </summary>
internal partial class RegisterDlg : Window
  {
  /// <summary>
  /// Cached license, either supplied by Run(Lock) or loaded once by Refresh; a non-blank serial
  /// here puts the dialog in registered mode.
  /// </summary>
  private ILock mLic;
  public string ProductName { get; private set; }
  private Locking.API.Product Product;
  /// <summary>
  /// Refers to the open dialog from the end of construction until the Closed handler clears it.
  /// </summary>
  internal static RegisterDlg It;
  /// <summary>
  /// Only read in DoRelease, where true closes this window instead of ending the process.
  /// </summary>
  private bool IsMuted;

  private Locking.API.LockFile LicFile;
  /// <summary>
  /// Path of the request file attached to the offline email; TryRegister or the release branch of
  /// Offline_Click sets it.
  /// </summary>
  private string ReqFile;



  /// <summary>
  /// Starts at 1; DoRenew sets it to 0 and DoRelease sets it to 2 before revealing the offline
  /// link.
  /// </summary>
  int OfflineCmd = 1; //0=Renew, 1=Register, 2=Release


  public RegisterDlg(Locking.API.Product product, Locking.API.LockFile file)
    {
    Utils.ApplyTheme(this);

    Product = product;
    ProductName = product.Name;
    LicFile = file;
    InitializeComponent();
    this.btnOffline.Click += Offline_Click;
    // Refresh must run first because UpdateLabels reads mLic, which Refresh may load from the
    // file.
    this.Loaded += ( a, b ) => { Refresh(); UpdateLabels(); };
    this.mSerial.Focus();
    // With no license file, the serial, email and name fields become read-only.
    if (file == null)
      {
      this.mSerial.IsReadOnly = mEmail.IsReadOnly = mName.IsReadOnly = true;
      }
    this.btnOK.Click += btnOK_Click;
    this.menuClose.Click += ( a, b ) => Close();
    this.btnCancel.Click += ( a, b ) => Close();
    this.menuRenew.Click += ( a, b ) => DoRenew();
    this.menuRelease.Click += ( a, b ) => DoRelease();
    this.menuViewDetails.Click += ( a, b ) => DoShowDetails();
    this.Closed += ( a, b ) =>
    {
      // Cancelling the pending Erase keeps its timer from writing to labelError after the window
      // has closed.
      ActAfter.Cancel( Erase );
      It = null;
    };
    It = this;
    }



  private void Offline_Click( object sender, RoutedEventArgs e )
    {
    try
      {
      string prompt = "Please generate a license file against the serial: " + mSerial.Text;
      if (!string.IsNullOrEmpty( mName.Text ))
        {
        prompt += System.Environment.NewLine;
        prompt += "- " + mName.Text;
        }
      string[] attachments = null;
      // Release: the license bytes are copied to a .request file beside the executable and the
      // license is released locally; if that throws, the error is shown and no email is started.
      if (this.OfflineCmd == 2)
        {
        //Release: Attach the license.
        ReqFile = Utils.GetLocalFile( ProductName + ".request" );
        byte[] bytes = LicFile.Read();
        System.IO.File.WriteAllBytes( ReqFile, bytes );

        prompt = "Please release attached license against the serial: " + mSerial.Text;

        try
          {
          LUtil.ReleaseOffline( mSerial.Text, LicFile.Path );
          }
        catch (System.Exception x)
          {
          this.Error = x.Message; return;
          }
        }
      // Register (1) and release (2) attach ReqFile; renew (0) attaches nothing.
      attachments = OfflineCmd >= 1 ? new string[] { ReqFile } : null;
      var reason = LUtil.RunEmailPopup( "licensing@vendor.example", (ProductName + " offline registration request."), prompt,
        new System.Windows.Interop.WindowInteropHelper( this ).Handle, "support@vendor.example", true, attachments );
      // A non-empty reason means the email failed; an empty one hides OK so the request is not
      // sent twice.
      if (!string.IsNullOrEmpty( reason ))
        {
        this.Error = reason;
        }
      else
        {
        this.Msg = "";
        //hide button to repeat email.
        this.btnOK.Visibility = Visibility.Collapsed;
        this.btnCancel.Content = "Close";
        }
      }
    catch (System.Exception x)
      {
      this.Error = "Email error: " + x.Message;
      return;
      }
    }



  private void Refresh()
    {
    if (LicFile != null && LicFile.Exists)
      {
      // The license is read from the file only while mLic is null; later calls reuse the cached
      // object.
      var L = mLic ?? (mLic = LUtil.GetLicense( LicFile, false ));
      if (L != null)
        {
        if (string.IsNullOrEmpty( ProductName )) { ProductName = L.ProductName; }
        // If the license's product id differs from the one passed in, Product is rebuilt from the
        // license id so that a later registration uses it.
        if (Product.ProductID != L.ProductID)
          {
          //Avoiding issues where the license id and the provided id dont match.
          Product = new( L.ProductID, ProductName );
          ProductName = L.ProductName;
          }
        this.mSerial.Text = L.Serial;
        this.mEmail.Text = L.Email;
        this.mName.Text = L.User;
        }
      // Reflects whether the stored license is valid; Run returns this value when the dialog
      // closes without OK.
      miOK = L != null && L.Status == Locking.API.ELockError.OK;
      }
    // Registered mode: the serial is locked, renew and release are enabled, and OK is hidden.
    if (this.mLic != null && !string.IsNullOrEmpty( this.mLic.Serial ))
      {
      this.mSerial.IsReadOnly = true;
      this.mSerial.IsReadOnlyCaretVisible = true;
      this.menuRenew.IsEnabled = true;
      this.menuRelease.IsEnabled = true;
      this.btnCancel.Content = "_Close";
      this.btnOK.Visibility = Visibility.Collapsed;
      }



    System.Windows.Input.Keyboard.Focus( this.mSerial );
    }



  /// <summary>
  /// Only a successful registration sets DialogResult and closes; on failure the dialog stays open
  /// with TryRegister's message.
  /// </summary>
  private async void btnOK_Click( object sender, RoutedEventArgs e )
    {
    var success = await TryRegister();
    if (success)
      {
      DialogResult = miOK = true;
      Close();
      }
    }



  private void UpdateLabels()
    {
    if (this.mLic != null && !DataLib.IsBlank( mLic.Serial ))
      {
      this.lblTitle.Content = ProductName + " license";
      this.lblText.Text = string.Format( "This copy of {0} is registered with following details:", ProductName );
      // The menu is shown only when there is a license file to renew or release.
      this.menu.Visibility = LicFile != null ? Visibility.Visible : Visibility.Collapsed;
      if (mLic.Status != Locking.API.ELockError.OK)
        {
        this.Error = Locking.API.Lib.ToS( mLic.Status );
        }
      }
    else
      {
      this.lblTitle.Content = string.Format( "Register {0}", ProductName );
      this.lblText.Text = string.Format( "This copy of {0} must be registered before use. Registration will require an internet connection, and will take less than a minute.", ProductName );
      this.menu.Visibility = Visibility.Collapsed;
      }
    }



  private async void DoRenew()
    {
    var c = "You will need an active internet connection to perform this operation."
       + System.Environment.NewLine
       + "Do you want to continue?";
    if (MessageBox.Show( this, c, "Renew License", MessageBoxButton.YesNo, MessageBoxImage.Exclamation ) != MessageBoxResult.Yes)
      return;

    this.Msg = "Renewing license...";
    bool iOffline = false;
    try
      {
      // Refresh runs whether or not renewal succeeds, but it reuses the cached mLic rather than
      // rereading the file.
      if (await LUtil.RenewAsync( mLic.Serial, LicFile ))
        {
        miOK = true;
        this.Msg = "Renew successful";
        }
      this.Refresh();
      }

    catch (System.Exception x)
      {
      // An exception plus a failed ping counts as being offline; otherwise the exception text is
      // shown.
      if (!LUtil.Ping())
        {
        iOffline = true;           //Offline network...
        Error = "Connection error";//support direct email as an alternate option.
        }
      else
        Error = x.Message;
      }
    if (iOffline)
      {
      // Renew mode makes Offline_Click send the serial with no attachment.
      OfflineCmd = 0;
      this.btnOffline.Inlines.Clear();
      this.btnOffline.Inlines.Add( "request offline" );
      this.offline.Visibility = Visibility.Visible;
      }
    }



  private void DoShowDetails()
    {
    DetailsDlg.Run( mLic, this );
    }



  private async void DoRelease( bool iSilent = false )
    {
    if (!iSilent)
      {
      var c = "You will need an active internet connection to perform this operation. "
        + "Once the license is released, you will need to register again before using the software."
        + System.Environment.NewLine
        + "Do you want to release the license from this system and stop the application?";
      if (MessageBox.Show( this, c, "Release License", MessageBoxButton.YesNo, MessageBoxImage.Exclamation ) != MessageBoxResult.Yes)
        return;
      }

    this.Msg = "Releasing license...";
    bool iOffline = false;
    try
      {
      // After a successful release the process exits with code 0, unless IsMuted, in which case
      // only this window closes.
      if (await LUtil.ReleaseAsync( mLic.Serial, LicFile ))
        {
        if (IsMuted)
          Close();
        else
          System.Environment.Exit( 0 );
        }
      }
    catch (System.Exception x)
      {
      if (!LUtil.Ping())
        {
        iOffline = true;           //Offline network...
        Error = "Connection error";//support direct email as an alternate option.
        }
      else
        Error = x.Message;
      }
    if (iOffline)
      {
      // Release mode makes Offline_Click attach the license and release it locally.
      OfflineCmd = 2;
      this.btnOffline.Inlines.Clear();
      this.btnOffline.Inlines.Add( "request offline" );
      this.offline.Visibility = Visibility.Visible;
      this.offlinehelp.ToolTip = "This would launch the default email application with the request data";  
      }
    }



  public static bool Run( Locking.API.LockFile file )
    {
    // Product.None starts with no known product; Refresh replaces it when the file holds a license
    // with a different id.
    RegisterDlg w = new RegisterDlg( Locking.API.Product.None, file ) { LicFile = file };
    w.ShowDialog();
    return w.miOK;
    }



  public static bool Run( Locking.API.Product product, Locking.API.LockFile file )
    {
    RegisterDlg w = new RegisterDlg( product, file );
    w.ShowDialog();
    return w.miOK;
    }



  /// <summary> Static method used to present the registration dialog.
  /// </summary>
  /// <param name="L">Lock providing the product, registration file and license details.</param>
  public static bool Run( Locking.API.Lock L )
    {
    if (L == null) return false;
    // mLic is set before ShowDialog, so Refresh on Loaded uses it and, when the file exists,
    // overwrites these prefilled fields with its values.
    RegisterDlg w = new RegisterDlg( L.Product, L.Src as Locking.API.LockFile ) { mLic = L.License };
    if (DataLib.IsBlank( w.mSerial.Text )) { w.mSerial.Text = L.Serial; }
    if (DataLib.IsBlank( w.mName.Text )) { w.mName.Text = L.User; }
    if (DataLib.IsBlank( w.mEmail.Text )) { w.mEmail.Text = L.Email; }
    if (L.Status != Locking.API.ELockError.OK) { w.Error = Locking.API.Lib.ToS( L.Status ); }

    w.ShowDialog();
    return w.miOK;
    }



  /// <summary>
  /// True once the loaded license is valid or a registration has succeeded; every Run overload
  /// returns it.
  /// </summary>
  bool miOK = false;

  /// <summary>
  /// Cleans the inputs and registers; it returns true only when RegisterAsync's result passes IsOK.
  /// A LockException other than CommunicationError shows its message, while a communication error
  /// writes a license request for offline use.
  /// </summary>
  private async System.Threading.Tasks.Task<bool> TryRegister()
    {
    string serial = DataLib.Clean( this.mSerial.Text );
    string user = DataLib.Clean( this.mName.Text );
    string email = DataLib.Clean( this.mEmail.Text );
    var licfile = this.LicFile;
    try
      {
      this.Msg = "Registering " + ProductName + "...";
      this.Cursor = System.Windows.Input.Cursors.Wait;
      var b = await Locking.API.Lib.RegisterAsync( Product, serial, user, email, licfile );
      return Locking.API.Lib.IsOK( b );
      }
    catch (Locking.API.LockException x)
      {
      if (x.Error != Locking.API.ELockError.CommunicationError)
        {
        Error = x.Message;
        return false;
        }
      //Offline option...

      var msg = x.Message;
      byte[] reqbytes = null;
      bool iOfflineSupported = false;
      // The request is saved next to the license file, so C:\app\x.lic gives C:\app\x.request.
      string filename = ReqFile = System.IO.Path.ChangeExtension( licfile.Path, ".request" );
      try
        {
        reqbytes = LUtil.MakeLicenseRequest( Product.ProductID, user, email, serial );
        }
      catch (Locking.API.LockException y)
        {
        Error = y.Message; return false;
        }
      catch (System.Exception y)
        {
        Error = "System error." + System.Environment.NewLine + y.Message; return false;
        }
      finally
        {
        this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
      // The offline link appears only if the ping fails and the request file exists after saving.
      if (!LUtil.Ping())
        {
        iOfflineSupported = true;   //Offline network...
        if (!DataLib.IsBlank( msg )) { msg += ". "; }
        msg += "Connection error";
        }

      Error = msg;
      DataLib.SaveRequest( reqbytes, filename );
      if (iOfflineSupported && filename != null && System.IO.File.Exists( filename ))
        {
        offline.Visibility = Visibility.Visible;
        }
      }
    catch (System.Exception x)
      {
      Error = "Unknown Error: " + x.Message;
      }
    finally
      {
      this.Cursor = System.Windows.Input.Cursors.Arrow;
      }
    // Every path that does not return IsOK's result ends here with false.
    return false;
    }



  private string Error { set { this.labelError.Text = value; this.labelError.Foreground = System.Windows.Media.Brushes.Red; } }
  /// <summary>
  /// Msg restarts the erase timer, so the label clears 15 seconds after the last message; Error
  /// schedules no erase.
  /// </summary>
  private string Msg { set { this.labelError.Text = value; this.labelError.Foreground = System.Windows.Media.Brushes.Black; ResetErase(); } }
  private void Erase() { try { labelError.Text = ""; } catch { } }//Safe method for delayed execution.
  private void ResetErase()
    {
    // Delegates for the same method and target compare equal, so repeated calls slide one timer,
    // and int.MaxValue means it keeps sliding.
    ActAfter.Delay( Erase, 15, int.MaxValue, Dispatcher );
    }
  }//end class RegisterDlg
