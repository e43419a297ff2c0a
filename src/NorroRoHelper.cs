/*
 * Opens web pages from the Outlook add-in and exchanges data with the web system, through short
 * HTTP calls and through browser windows. The static HTTP helpers each arm an ATTimer that hands
 * the request to AIFOManager.KillProcess when the interval runs out, and stop it once the call
 * returns. Navigate picks a browser flow from a menu's attributes and posts mail fields and
 * credentials. When the browser checks for uploads or closes, StartUpload reads the parent id from
 * the page's script and sends the mail's attachments on a background thread, and Browser_Close
 * then refreshes calendar or contacts or stores returned XML. Single sign-on polls a FrmBrowser
 * window on a timer until the page reaches the cookies or error address.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using EvnoVel.Browsers;

namespace EvnoVel
{
	/// <summary>
	/// Instance state ties one Navigate call to the later upload and close callbacks, so a new
	/// Navigate on the same instance replaces the mail and upload flags of the previous one.
	/// </summary>
	public class NorroRoHelper
	{
		/// <summary>
		/// Shared by all instances and by the static helpers, including the single sign-on timer
		/// callback.
		/// </summary>
		private static Logger logger = new Logger(typeof(NorroRoHelper));
		/// <summary>
		/// Set by Navigate from the given or selected mail, then read by the attachment checks,
		/// StartUpload, UploadAttachment and Browser_Close.
		/// </summary>
		private OlMail outlookMail;
		/// <summary>
		/// Set to true once StartUpload starts the upload thread, so a later check or the close
		/// handler does not start a second upload.
		/// </summary>
		private bool hasBeenUploaded = false;
		/// <summary>
		/// Reset for each mail navigation and set to true only when HasUploadedAttachments accepts
		/// at least one attachment.
		/// </summary>
		private bool willBeUploaded = false;
		/// <summary>
		/// Filled from the page script by GetParentObjectId and sent with every attachment upload.
		/// </summary>
		private string parentObjectId = string.Empty;
		/// <summary>
		/// Static so the timer callback, which receives only the timer, can reach the window; each
		/// single sign-on call replaces the previous reference.
		/// </summary>
		private static FrmBrowser SingleSignOnBrowser;
		/// <summary>
		/// Digits parsed from the page script and passed to every upload call.
		/// </summary>
		private string publishStatus = string.Empty;
		/// <summary>
		/// Copied from the menu's UploadAttachmentType by IsAttachmentUploadedMenu.
		/// </summary>
		private string uploadDestinationType = string.Empty;
		/// <summary>
		/// Decoded from the page script and used in upload failure messages and logs.
		/// </summary>
		private string itemInformation = string.Empty;
		/// <summary>
		/// The menu's LocalTerm, stored by HasUploadedAttachments for messages shown later from
		/// GetParentObjectId and UploadAttachment.
		/// </summary>
		private string localTerm = string.Empty;

		/// <summary>
		/// The browser opened most recently by this instance; the close, error and upload handlers
		/// read its Url and quit it.
		/// </summary>
		private Browser Browser { get; set; }

		public NorroRoHelper()
		{
		}

		/// <summary>
		/// Returns the raw response text. Only the logged copy has the password masked: if the URL
		/// contains "&amp;password=" followed by the URL-encoded stored password, that part becomes
		/// "&amp;password=****", while the request itself uses the unmasked URL.
		/// </summary>
		public static string ImportNorroroItems(string urlGetCalItems)
		{
			string outUrlGetItems = urlGetCalItems.Replace("&password=" + Utils.UrlEncode(AIFOManager.GetAttribute(UserKey.Password)), "&password=****");
			logger.ExtendLog("About to call HTTP with web string:" + outUrlGetItems);

			HttpRequest request = new HttpRequest();
			// Until Stop below, the timer passes this request to AIFOManager.KillProcess when
			// AIFOManager.TimeOutInterval elapses, so a hanging call can be ended.
			ATTimer timer = new ATTimer(AIFOManager.TimeOutInterval, new ATTimer.TimerEventHandler(AIFOManager.KillProcess), request);
			string returnString = request.Request(urlGetCalItems, string.Empty);
			logger.ExtendLog("HTTP invoked.");            
            
			timer.Stop();
            
			return returnString;
		}
        
		/// <summary>
		/// Posts the hashtable as a form body and wraps the response text together with the
		/// request's status code and error code.
		/// </summary>
		public static Response CheckLogin(string loginUrl, Hashtable data)
		{
			logger.ExtendLog("About to call HTTP with web string:" + loginUrl, data);
			string postString = Browser.BuildPostString(data);

			HttpRequest request = new HttpRequest();
			ATTimer timer = new ATTimer(AIFOManager.TimeOutInterval, new ATTimer.TimerEventHandler(AIFOManager.KillProcess), request);
			string responseString = request.Request(loginUrl, postString);
			logger.ExtendLog("HTTP invoked. Return string: " + responseString);

			timer.Stop();

			return new Response(responseString, request.StatusCode, request.ErrorCode);
		}

		/// <summary>
		/// Same timed pattern as the other helpers, but returns HttpRequest.IsSessionActive's
		/// result instead of the response text.
		/// </summary>
		public static bool IsSessionActive(string address)
		{
			logger.ExtendLog("About to check if IsSessionActive: " + address);            
            
			HttpRequest request = new HttpRequest();
			ATTimer timer = new ATTimer(AIFOManager.TimeOutInterval, new ATTimer.TimerEventHandler(AIFOManager.KillProcess), request);
			bool returnBool = request.IsSessionActive(address);
			logger.ExtendLog("IsSessionActive invoked. Return : " + returnBool.ToString());            
            
			timer.Stop();            
            
			return returnBool;
		}

		/// <summary>
		/// The response is requested only for logging; its body is left out of the log when it
		/// contains a password input, so a login page is not dumped into the log.
		/// </summary>
		public static void InvalidateSession(string url)
		{
			logger.ExtendLog("About to InvalidateSession: " + url);

			HttpRequest request = new HttpRequest();			
			ATTimer timer = new ATTimer(AIFOManager.TimeOutInterval, new ATTimer.TimerEventHandler(AIFOManager.KillProcess), request);
			string responseString = request.Request(url, string.Empty);

			string logString = "InvalidateSession Invoked. ";
			if (!responseString.Contains("type=\"password\""))
			{
				logString = logString + " Return : " + responseString;
			}
			logger.ExtendLog(logString);            
            
			timer.Stop();            
		}

		/// <summary>
		/// Nothing happens unless the session is active and the menu has a DisplayInMenu value.
		/// DisplayType "0" opens ConnectUrl, with mail data when DataSource is "Mail". DisplayType
		/// "Home" opens the home page. Any other type does nothing.
		/// </summary>
		public void Navigate(Menu menu, OlMail mail)
		{
			string url = AIFOManager.GetURL(Constant.PreLoginUrlStr);
			string childUrl = null;

			// Returns silently, so the caller gets no browser and no message from this method.
			if (AIFOManager.IsSessionActive(url) == false)
			{
				return;
			}

			Hashtable postData = null;

			if (!string.IsNullOrEmpty(menu.GetAttribute("DisplayInMenu")))
			{
				if (menu.GetAttribute("DisplayType").Equals("0"))
				{
					childUrl = AIFOManager.GetURL(menu.GetAttribute("ConnectUrl"));
					// With PreLogin "1" the request type goes onto the pre-login URL and no
					// credentials are posted; otherwise credentials are posted and the request
					// type goes onto the child URL.
					if (!string.IsNullOrEmpty(menu.GetAttribute("DataSource")) && menu.GetAttribute("DataSource") == "Mail")
					{
						postData = new Hashtable();

						// An explicitly passed mail wins, and the current selection is used only
						// when none is given.
						if (mail != null)
						{
							outlookMail = mail;
						}
						else
						{
							outlookMail = OutlookHelper.GetSelectedMail();
						}
						if (outlookMail != null)
						{
							// A line break followed by a non-breaking space becomes a plain line
							// break before trimming, and an empty result is posted as a single
							// space instead of an empty field.
							string body = outlookMail.GetAttribute("Body").Replace("\r\n\u00A0", "\r\n").Trim();
							if (body == null || body.Length == 0)
							{
								body = " ";
							}
							postData.Add("Subject", outlookMail.GetAttribute("Subject"));
							postData.Add("Body", body);
							postData.Add("Sender", outlookMail.GetAttribute("SenderName"));
							postData.Add("Received", outlookMail.GetAttribute("ReceivedTime"));
							postData.Add("Emadd", outlookMail.GetAttribute("SenderEmailAddress"));
							postData.Add("Ticket", outlookMail.GetAttribute("Ticket"));
							// Cleared here so a flag left over from an earlier mail cannot trigger
							// an upload for this one.
							willBeUploaded = false;
							// An upload is planned only when the menu names an upload destination
							// and the user accepts the attachment checks; the server is then told
							// through HasAttachment.
							if (IsAttachmentUploadedMenu(menu))
							{
								if (HasUploadedAttachments(menu))
								{
									willBeUploaded = true;
									postData.Add("HasAttachment", true);
								}
							}

							// Registers Browser_Close and StartUpload on the new browser, so the
							// upload can start when the page signals or the window closes.
							Browser = this.SetupBrowser(menu);
							//back compatibility: if web service do not contain PreLogin attribute, consider it as Post method
							//move Prelogin to web service so that the web service can control the style of prelogin.
							if (!string.IsNullOrEmpty(menu.GetAttribute("PreLogin")) && menu.GetAttribute("PreLogin").Equals("1"))
							{
								if (!string.IsNullOrEmpty(menu.GetAttribute("RequestType")) && menu.GetAttribute("RequestType").Length > 0)
								{
									url = Utils.AppendRequestTypeInURL(menu.GetAttribute("RequestType"), url);
								}
								// Passes willBeUploaded so the browser knows whether an attachment
								// upload is expected.
								Browser.Navigate(url, childUrl, postData, willBeUploaded);
								return;
							}
							// The non-pre-login path sends the stored username and password in the
							// form body itself.
							postData.Add("username", AIFOManager.GetAttribute(UserKey.Username));
							postData.Add("password", AIFOManager.GetAttribute(UserKey.Password));
							if (!string.IsNullOrEmpty(menu.GetAttribute("RequestType")) && menu.GetAttribute("RequestType").Length > 0)
							{
								childUrl = Utils.AppendRequestTypeInURL(menu.GetAttribute("RequestType"), childUrl);
							}
							Browser.Navigate(url, childUrl, postData, willBeUploaded);
							
							return;
						}
						else
						{
							//this is used to handle the payload directly (not in drafts).
                            if (menu.GetAttribute("Name") == "AddTicketFromEmail")
                            {
                                // With no mail to post, this menu opens the AddTicket address
                                // instead of its ConnectUrl.
                                childUrl = AIFOManager.GetURL(Constant.AddTicket); 
                            }

							Browser = this.SetupBrowser(menu);
							//back compatibility: if web service do not contain PreLogin attribute, consider it as Post method
							//move Prelogin to web service so that the web service can control the style of prelogin.
							if (!string.IsNullOrEmpty(menu.GetAttribute("PreLogin")) && menu.GetAttribute("PreLogin").Equals("1"))
							{
								if (!string.IsNullOrEmpty(menu.GetAttribute("RequestType")) && menu.GetAttribute("RequestType").Length > 0)
								{
									url = Utils.AppendRequestTypeInURL(menu.GetAttribute("RequestType"), url);
								}
								// Without mail data the pre-login path uses a plain GET, and the
								// empty postData is not sent.
								Browser.NavigateGet(url,childUrl);
								return;
							}
							postData.Add("username", AIFOManager.GetAttribute(UserKey.Username));
							postData.Add("password", AIFOManager.GetAttribute(UserKey.Password));
							if (!string.IsNullOrEmpty(menu.GetAttribute("RequestType")) && menu.GetAttribute("RequestType").Length > 0)
							{
								childUrl = Utils.AppendRequestTypeInURL(menu.GetAttribute("RequestType"), childUrl);
							}
							Browser.Navigate(url, childUrl, postData);
							return;
						}
					}
					else
					{
						// Non-mail data sources follow the same pre-login split, but post no mail
						// fields and plan no upload.
						Browser = this.SetupBrowser(menu);
						postData = new Hashtable();
						//back compatibility: if web service do not contain PreLogin attribute, consider it as Post method
						//move Prelogin to web service so that the web service can control the style of prelogin.
						if (!string.IsNullOrEmpty(menu.GetAttribute("PreLogin")) && menu.GetAttribute("PreLogin").Equals("1"))
						{
							if (!string.IsNullOrEmpty(menu.GetAttribute("RequestType")) && menu.GetAttribute("RequestType").Length > 0)
							{
								url = Utils.AppendRequestTypeInURL(menu.GetAttribute("RequestType"), url);
							}
							Browser.NavigateGet(url, childUrl);
							return;
						}
						postData.Add("username", AIFOManager.GetAttribute(UserKey.Username));
						postData.Add("password", AIFOManager.GetAttribute(UserKey.Password));
						if (!string.IsNullOrEmpty(menu.GetAttribute("RequestType")) && menu.GetAttribute("RequestType").Length > 0)
						{
							childUrl = Utils.AppendRequestTypeInURL(menu.GetAttribute("RequestType"), childUrl);
						}
						Browser.Navigate(url, childUrl, postData);
						return;
					}
				}
				else if (menu.GetAttribute("DisplayType").Equals("Home"))
				{
					// The home flow posts nothing itself; NorroroHome receives the credentials,
					// and the pre-login URL always carries the RequestSystem request type.
					childUrl = AIFOManager.GetURL(menu.GetAttribute("ConnectUrl"));
					if (!string.IsNullOrEmpty(menu.GetAttribute("RequestType")) && menu.GetAttribute("RequestType").Length > 0)
					{
						childUrl = Utils.AppendRequestTypeInURL(menu.GetAttribute("RequestType"), childUrl);
					}
					url = Utils.AppendRequestTypeInURL(Constant.RequestSystem, url);
					// For "Home" menus SetupBrowser adds only the error handler, so closing this
					// window triggers no upload or refresh.
					Browser = this.SetupBrowser(menu);
					Browser.NorroroHome(url, childUrl, AIFOManager.GetAttribute(UserKey.Username), AIFOManager.GetAttribute(UserKey.Password));
				}
			}
		}

		/// <summary>
		/// Uses a fresh default browser that is not stored in the Browser property, so this
		/// instance's handlers are not attached to it.
		/// </summary>
		public void GetNorroroOnline()
		{
			Browser browser = BrowserFactory.GetDefaultBrowser();
			browser.OpenNorroroOnline();
		}

		/// <summary>
		/// The XML is added to the caller's hashtable under "passXML"; Hashtable.Add throws if that
		/// key is already present.
		/// </summary>
		public void NavigateSendContacts(string inUrl, Hashtable inPostData, string xml)
		{
			if (!AIFOManager.IsSessionActive(inUrl))
			{
				return;
			}
			string outUrl = AIFOManager.GetURL(Constant.PreLoginUrlStr);

			outUrl = Utils.AppendRequestTypeInURL(Constant.RequestSystem, outUrl);

			inPostData.Add("passXML", xml);

			Browser = BrowserFactory.GetDefaultBrowser();
			// Uses the contact display size from AIFOManager and shows the window explicitly after
			// navigation starts.
			Browser.SetBrowserSize(AIFOManager.SendContactDisplayWidth, AIFOManager.SendContactDisplayHeight);
			Browser.AddCloseHandler(this.Browser_Close);
			Browser.AddErrorHandler(this.Browser_NavigateError);
			Browser.Navigate(outUrl, inUrl, inPostData);
			Browser.Show();
		}

		/// <summary>
		/// Uses the stored address and username.
		/// </summary>
		public void NavigateToSingleSignon()
		{
			NavigateToSingleSignon(AIFOManager.GetAttribute(UserKey.Address), AIFOManager.GetAttribute(UserKey.Username));
		}

		public void NavigateToSingleSignon(string address, string username)
		{
			string domain = GetDomain(username);
			string url = AIFOManager.GetAttribute(ConfigKey.UseSSL) +
				address +
				Constant.LaunchOpenIDConnectUrl +
				domain +
				"&returnUrl=" +
				AIFOManager.GetAttribute(ConfigKey.UseSSL) + address + Constant.OpenIDConnectNorroroCookiesUrl;

			// Creating a new window replaces any earlier reference, so the polling callback
			// watches only this one.
			SingleSignOnBrowser = new FrmBrowser();
			SingleSignOnBrowser.Width = AIFOManager.SendContactDisplayWidth;
			SingleSignOnBrowser.Height = AIFOManager.SendContactDisplayHeight;
			SingleSignOnBrowser.Navigate(url);
			SingleSignOnBrowser.Show();

			logger.ExtendLog("Starting Timer for Single Sign On");
			// The timer is not stored here: CheckSingleSignonComplete receives it on each tick,
			// stops it itself, and reads the address from it.
			ATTimer timer = new ATTimer(2000, new ATTimer.TimerEventHandler(CheckSingleSignonComplete), null, address);
		}

		/// <summary>
		/// Adds the XML under "xml" to the caller's hashtable. requestType must not be null; an
		/// empty string leaves the pre-login URL unchanged.
		/// </summary>
		public void NavigateSendCalendar(string inUrl, Hashtable inPostData, string requestType, string xml)
		{
			if (!AIFOManager.IsSessionActive(inUrl))
			{
				return;
			}

			inPostData.Add("xml", xml);
			Browser = BrowserFactory.GetDefaultBrowser();
			Browser.AddCloseHandler(this.Browser_Close);
			Browser.AddErrorHandler(this.Browser_NavigateError);

			string outUrl = AIFOManager.GetURL(Constant.PreLoginUrlStr);
			
			if (requestType.Length > 0)
			{
				outUrl = Utils.AppendRequestTypeInURL(requestType, outUrl);
			}

			Browser.Navigate(outUrl, inUrl, inPostData);
		}

		/// <summary>
		/// The session is checked only against the send URL. Both target URLs go to the browser
		/// together with their own post data, after a pre-login with the RequestManual type.
		/// </summary>
		public void SendToNorroro(string sendToNorroroUrl, string addContactNoteUrl, Hashtable sendToNorroroPostData, Hashtable addContactNotePostData)
		{
			string inSendToNorroroUrl = AIFOManager.GetURL(sendToNorroroUrl);

			if (!AIFOManager.IsSessionActive(inSendToNorroroUrl))
			{
				return;
			}

			string inAddContactNoteUrlStr = AIFOManager.GetURL(addContactNoteUrl);

			string url = AIFOManager.GetURL(Constant.PreLoginUrlStr);
			url = Utils.AppendRequestTypeInURL(Constant.RequestManual, url);
			Browser = BrowserFactory.GetDefaultBrowser();
			Browser.AddErrorHandler(this.Browser_NavigateError);
			Browser.SendToNorroro(url, inSendToNorroroUrl, inAddContactNoteUrlStr, sendToNorroroPostData, addContactNotePostData);
		}

		/// <summary>
		/// On each tick, a missing or disposed window ends polling. Otherwise the current URL is
		/// lowercased and compared with the lowercased error and cookies addresses. The error
		/// address is checked first, so a URL containing both counts as a failure. Any other URL
		/// leaves the timer running for the next tick.
		/// </summary>
		public static void CheckSingleSignonComplete(ATTimer timer)
		{
			logger.ExtendLog("CompleteSingleSignon Handler Called");

			if (SingleSignOnBrowser == null || SingleSignOnBrowser.IsDisposed)
			{
				timer.Stop();
				CloseSingleSignOnBrowser();
			}
			else
			{
				if (SingleSignOnBrowser.Url != null)
				{
					string url = SingleSignOnBrowser.Url.ToLower();
					if (url.Contains(Constant.OpenIDConnectNorroroErrorUrl.ToLower()))
					{
						timer.Stop();
						CloseSingleSignOnBrowser();
						Utils.ShowMessage(MessageResource.SingleSignOnFailure, IconType.Icon_Error);
					}
					else if (url.Contains(Constant.OpenIDConnectNorroroCookiesUrl.ToLower()))
					{
						timer.Stop();
						SuccessfulSingleSignOn(timer);
					}
				}
			}
        }
        
		/// <summary>
		/// Copies every hidden input of the returned page into the shared cookie container, then
		/// finishes the login and re-enables the add-in.
		/// </summary>
		private static void SuccessfulSingleSignOn(ATTimer timer)
		{
			HtmlDocument htmlDocument = SingleSignOnBrowser.Document;

			// Created on first use; later logins add to the same static container.
			if (HttpRequest.CookieContainer == null)
			{
				HttpRequest.CookieContainer = new CookieContainer();
			}

			foreach (HtmlElement htmlElement in htmlDocument.GetElementsByTagName("input"))
			{
				string type = htmlElement.GetAttribute("type");
				if ("hidden" == type)
				{
					string theValue = htmlElement.GetAttribute("value");
					// Commas, semicolons and spaces are percent-encoded because System.Net.Cookie
					// rejects values containing commas or semicolons; "a b,c" becomes "a%20b%2Cc".
					theValue = theValue.Replace(",", "%2C");
					theValue = theValue.Replace(";", "%3B");
					theValue = theValue.Replace(" ", "%20");
					string theName = htmlElement.GetAttribute("name");

					string address = string.Empty;
					// The address passed to the timer wins over the stored one, so a sign-on for a
					// newly entered address sets cookies for that host.
					if (!string.IsNullOrEmpty(timer.Address))
					{
						address = timer.Address;
					}
					else
					{
						address = AIFOManager.GetAttribute(UserKey.Address);
					}
					HttpRequest.CookieContainer.Add(new Uri(AIFOManager.GetAttribute(ConfigKey.UseSSL) + address), new Cookie(theName, theValue));
				}
			}

			// Counts every cookie in the container, including cookies from earlier logins, not
			// only the ones added above.
			if (HttpRequest.CookieContainer.Count > 0)
			{
				HttpRequest httpRequest = new HttpRequest();

				string address = string.Empty;
				if (!string.IsNullOrEmpty(timer.Address))
				{
					address = timer.Address;
				}
				else
				{
					address = AIFOManager.GetAttribute(UserKey.Address);
				}
				// Requests login info from the initialization endpoint on the same host with the
				// cookies now set, and stores it as the user info.
				LoginInfo loginInfo = httpRequest.InitializeMicrosoftOutlookExtension(AIFOManager.GetAttribute(ConfigKey.UseSSL) + address + Constant.InitializeMicrosoftOutlookExtensionUrl);
				AIFOManager.SetUserInfo(loginInfo);

				CloseSingleSignOnBrowser();

				// The add-in is re-enabled before the ribbon reloads, so the reloaded ribbon
				// reflects the enabled state.
				AIFOManager.IsAddInDisabled = false;
				Globals.ThisAddIn.ReloadRibbon();

				//load calendar and contact items.
				Thread bgLoadCalendarContactItems = new Thread(new ThreadStart(Globals.ThisAddIn.LoadContactsCalendarItemsInBackground));
				bgLoadCalendarContactItems.IsBackground = true; //make sure the thread will be closed when the main thread complete.
				bgLoadCalendarContactItems.Start();

				//if the option form is opened; the form will be refreshed.
				if (AIFOManager._formOption != null && AIFOManager._formOption.Visible)
				{
					// BeginInvoke queues ValidLogin on the options form's UI thread and does not
					// wait for it.
					AIFOManager._formOption.BeginInvoke(new Action(() =>
                    {
                        AIFOManager._formOption.ValidLogin(false, true);	////invoke the validate function.
                    }));
				}
			}
		}

		/// <summary>
		/// A disposed window only has its reference cleared. A live one is hidden and closed on its
		/// own thread through Invoke, and the finally block clears the reference even if Close
		/// throws.
		/// </summary>
		private static void CloseSingleSignOnBrowser()
		{
			if (SingleSignOnBrowser != null && SingleSignOnBrowser.IsDisposed)
			{
				// A window the user closed cannot be invoked; only the reference is cleared.
				SingleSignOnBrowser = null;
			}
			else if (SingleSignOnBrowser != null)
			{
				SingleSignOnBrowser.Invoke(new Action(() =>
				{
					try
					{
						SingleSignOnBrowser.Hide();
						SingleSignOnBrowser.Close();
					}
					finally
					{
						SingleSignOnBrowser = null;
					}
				}));
			}
		}

		/// <summary>
		/// Runs when the browser window closes. A pending upload is tried first. The page address
		/// then picks a refresh, checked in the order shown and taking the first match. Exceptions
		/// are logged and not rethrown.
		/// </summary>
		public void Browser_Close()
		{
			try
			{
				logger.BasicLog("Browser Session has been terminated.");
				// Read before StartUpload and Quit so the address of the page that was open at
				// close time is used.
				string inUrl = Browser.Url;
				StartUpload();

				// An upload was planned but never started, for example when no parent id was
				// found, so the prepared attachment files are removed.
				if (!hasBeenUploaded && willBeUploaded && outlookMail != null)
				{
					outlookMail.DeleteFolderAndFiles(outlookMail.UploadDirectory);
				}

				// IndexOf > 0 requires the fragment to appear after the first character; a URL
				// starting with it would not match this branch.
				if (inUrl.IndexOf(AIFOManager.AddTodoUrl) > 0)
				{
					// When CalRefresh is off the browser is not quit here and nothing is
					// reimported.
					if (AIFOManager.GetBoolAttribute(ConfigKey.CalRefresh))
					{
						Browser.Quit();
						//Gets the START and END DATE used by that Main Form to search for appointments.
						AIFOManager.IsSyncCalendarItem = true;
						DateTime now = DateTime.Now;
						// The calendar is reimported for the start and end dates that Utils
						// derives from the current time.
						DateTime start = Utils.GetCalendarImportStartDate(now);
						DateTime end = Utils.GetCalendarImportEndDate(now);
						ThisAddIn.GetDataRequestType = Constant.RequestSystem;
						AIFOManager.ImportCalendarItems(AIFOManager.CalendarItemUrl, start, end);
					}
				}
				else if (inUrl.IndexOf(AIFOManager.AddSerUrl) > 0)
				{
					if (AIFOManager.GetBoolAttribute(ConfigKey.CalRefresh))
					{
						Browser.Quit();
						//Gets the START and END DATE used by that Main Form to search for appointments.
						AIFOManager.IsSyncCalendarItem = true;
						DateTime now = DateTime.Now;
						DateTime start = Utils.GetCalendarImportStartDate(now);
						DateTime end = Utils.GetCalendarImportEndDate(now);
						ThisAddIn.GetDataRequestType = Constant.RequestSystem;
						AIFOManager.ImportCalendarItems(AIFOManager.CalendarItemUrl, start, end);
					}
				}
				else if (inUrl.IndexOf(AIFOManager.AddAppUrl) > 0)
				{
					if (AIFOManager.GetBoolAttribute(ConfigKey.CalRefresh))
					{
						Browser.Quit();
						//Gets the START and END DATE used by that Main Form to search for appointments.
						AIFOManager.IsSyncCalendarItem = true;
						DateTime now = DateTime.Now;
						DateTime start = Utils.GetCalendarImportStartDate(now);
						DateTime end = Utils.GetCalendarImportEndDate(now);
						ThisAddIn.GetDataRequestType = Constant.RequestSystem;
						AIFOManager.ImportCalendarItems(AIFOManager.CalendarItemUrl, start, end);
					}
				}
				else if (inUrl.IndexOf(AIFOManager.AddContactNoteUrl) > 0 || inUrl.IndexOf(AIFOManager.AddContactNoteFromEmailUrl) > 0)
				{
					if (AIFOManager.GetBoolAttribute(ConfigKey.CalRefresh))
					{
						Browser.Quit();
						//Gets the START and END DATE used by that Main Form to search for appointments.
						AIFOManager.IsSyncCalendarItem = true;
						DateTime now = DateTime.Now;
						DateTime start = Utils.GetCalendarImportStartDate(now);
						DateTime end = Utils.GetCalendarImportEndDate(now);
						ThisAddIn.GetDataRequestType = Constant.RequestSystem;
						AIFOManager.ImportCalendarItems(AIFOManager.CalendarItemUrl, start, end);
					}
				}
				else if (inUrl.IndexOf(AIFOManager.AddContactUrl) > 0)
				{
					// Contacts use their own ConRefresh flag and pass the ConAcctOwn setting to
					// the import.
					if (AIFOManager.GetBoolAttribute(ConfigKey.ConRefresh))
					{
						Browser.Quit();
						AIFOManager.IsSyncContact = true;
						bool conAcctOwn = AIFOManager.GetBoolAttribute(ConfigKey.ConAcctOwn);
						ThisAddIn.GetDataRequestType = Constant.RequestSystem;
						AIFOManager.ImportContacts(AIFOManager.ContactUrl, false, conAcctOwn);
					}
				}
				else
				{
					// The returned XML is read from the page before Quit, while the page's
					// elements can still be read.
					GetATData(Browser);
					Browser.Quit();
				}
			}
			catch (Exception ex)
			{
				logger.ErrorLog(ex);
			}
		}

		/// <summary>
		/// Reads three fields from the page and HTML-decodes them. Only the first non-blank one is
		/// saved, in the order contacts, to-dos, calendar.
		/// </summary>
		public void GetATData(Browser browser)
		{
			//Receives data returned from the Norroro web system.
			string contactxml = WebUtility.HtmlDecode(browser.GetElementValue("contactxml"));
			string todoxml = WebUtility.HtmlDecode(browser.GetElementValue("todoxml"));
			string calxml = WebUtility.HtmlDecode(browser.GetElementValue("xml"));
			if (!string.IsNullOrWhiteSpace(contactxml))
			{
				logger.ExtendLog("Captured return Contact data from Norroro. XML = " + contactxml);
				OutlookHelper.SaveContacts(contactxml);
			}
			else if (!string.IsNullOrWhiteSpace(todoxml))
			{
				logger.ExtendLog("Captured return Todo data from Norroro. XML = " + todoxml);
				OutlookHelper.SaveToDos(todoxml);
			}
			else if (!string.IsNullOrWhiteSpace(calxml))
			{
				logger.ExtendLog("Captured return Calendar data from Norroro. XML = " + calxml);
				OutlookHelper.SaveExportedAppointment(calxml);
			}
		}

		/// <summary>
		/// Check whether has uploaded attachments.
		/// </summary>
		/// <returns>true:has upladed attachemnts,false:hasn't upladed attachemnts.</returns>
		public bool HasUploadedAttachments(Menu menu)
		{
			// Returns false when there are no attachments, the user cancels, the attachments
			// cannot be prepared, or none remain valid. In the last three cases the upload folder
			// is removed, except when the first prompt is cancelled.
			bool validAttachments = false;
			DialogResult dialogResult;

			logger.ExtendLog("start the HasUploadedAttachment() function.");
			// Stored in the field for messages shown later during the upload.
			localTerm = this.GetLocalTerm(menu);

			// outlookMail must already be set; Navigate calls this only after checking that a mail
			// is available.
			if (outlookMail.HasAttachment)
			{
				dialogResult = Utils.ShowQuestion(GetAlertMessage(menu, "UploadAttachments"), ButtonType.Button_Ok_Cancel);
				if (dialogResult == DialogResult.Cancel)
				{
					return validAttachments;
				}

				try
				{
					// Fills the size flags, the invalid extension list and the valid attachment
					// list that are checked below.
					outlookMail.GetUploadedAttachments();
				}
				catch (Exception ex)
				{
					logger.ExtendLog("Has Uploaded Attachemnts failed.");
					logger.ErrorLog(ex);
					Utils.ShowMessage(GetAlertMessage(menu, "GetUploadedAttachmentFailed"), IconType.Icon_Error);
					return validAttachments;
				}

				// if files size exceed the max file size
				if (outlookMail.ExceedMaxBatchFileSize)
				{
					// The byte limit is shown in megabytes: a limit of 10485760 bytes shows as 10.
					Utils.ShowMessage(String.Format(MessageResource.ExceedMaxBatchFileSize, (Constant.MaxBatchFileSize / (1024 * 1024))), IconType.Icon_Info);
					outlookMail.DeleteFolderAndFiles(outlookMail.UploadDirectory);
					return validAttachments;
				}

				// Files with invalid extensions are only reported; the check continues with the
				// remaining files.
				if (outlookMail.InvalidExtensions.Count > 0)
				{
					string invalidExtensions = Utils.ListValueToString(outlookMail.InvalidExtensions);
					Utils.ShowMessage(String.Format(MessageResource.InvalidExtensions, invalidExtensions), IconType.Icon_Info);
				}

				if (outlookMail.ExceedSingleFileSize)
				{
					// When some files are still valid the user may go on without the oversized
					// ones; when none are left it is an error.
					if (outlookMail.ValidAttachments.Count > 0)
					{
						dialogResult = Utils.ShowQuestion(String.Format(MessageResource.ExceedSingleFileSize, (Constant.MaxSingleFileSize / (1024 * 1024))), ButtonType.Button_Ok_Cancel);
						if (dialogResult == DialogResult.Cancel)
						{
							outlookMail.DeleteFolderAndFiles(outlookMail.UploadDirectory);
							return validAttachments;
						}
					}
					else
					{
						Utils.ShowMessage(String.Format(MessageResource.ExceedSingleFileSizeError, (Constant.MaxSingleFileSize / (1024 * 1024))), IconType.Icon_Error);
						outlookMail.DeleteFolderAndFiles(outlookMail.UploadDirectory);
						return validAttachments;
					}
				}

				if (outlookMail.ExceedBatchFileSize)
				{
					// Unlike the maximum batch limit above, exceeding this combined size only asks
					// the user, who may continue.
					dialogResult = Utils.ShowQuestion(GetAlertMessage(menu, "ExceedCombinedFileSize"), ButtonType.Button_Ok_Cancel);
					if (dialogResult == DialogResult.Cancel)
					{
						outlookMail.DeleteFolderAndFiles(outlookMail.UploadDirectory);
						return validAttachments;
					}
				}

				if (outlookMail.ValidAttachments.Count > 0)
				{
					validAttachments = true;
				}
				else
				{
					Utils.ShowMessage(MessageResource.InvalidAttachments, IconType.Icon_Info);
					outlookMail.DeleteFolderAndFiles(outlookMail.UploadDirectory);
				}
			}
			logger.ExtendLog("end the HasUploadedAttachment() function.");
			return validAttachments;
		}

		/// <summary>
		/// Get ParentObjectId in IE open url.
		/// </summary>
		/// <param name="url"></param>
		private string GetParentObjectId(string url)
		{
			logger.ExtendLog("GetParentObjectId() function start: url= " + url);
			string returnParentObjectId = string.Empty;
			if (!string.IsNullOrEmpty(url))
			{
				if (outlookMail.NeededUpload == true)
				{
					if ((url.IndexOf(Constant.ServiceTicketURL, StringComparison.OrdinalIgnoreCase) > 0)
					|| (url.IndexOf(Constant.ServiceTicketNewURL, StringComparison.OrdinalIgnoreCase) > 0)
					|| (url.IndexOf(Constant.JournalPopURL, StringComparison.OrdinalIgnoreCase) > 0)
					|| (url.IndexOf(Constant.TicketNoteURL, StringComparison.OrdinalIgnoreCase) > 0)
					|| (url.IndexOf(Constant.AddTicketNoteFromEmail, StringComparison.OrdinalIgnoreCase) > 0)
					|| (url.IndexOf(Constant.AddProjectNoteFromEmail, StringComparison.OrdinalIgnoreCase) > 0)
					|| (url.IndexOf(Constant.AddTaskNoteFromEmail, StringComparison.OrdinalIgnoreCase) > 0))
					{
						string scriptInnerHTML = Browser.GetScriptElementValue("NorroroMOEEnhancement");
						logger.ExtendLog("GetParentObjectId() function : scriptInnerHTML= " + scriptInnerHTML);
						if (!string.IsNullOrEmpty(scriptInnerHTML))
						{
							// \d+ limits matches to numeric ids; the first match in the script is
							// used.
							Regex regexObj = new Regex(@"NorroroMOEParentObjectId=\d+;", RegexOptions.IgnoreCase);
							Match matchResults = regexObj.Match(scriptInnerHTML);
							if (matchResults.Success)
							{
								string idVariable = matchResults.ToString();
								// The match ends in ";", so the last character is dropped before
								// splitting; "NorroroMOEParentObjectId=123;" gives
								// ["NorroroMOEParentObjectId", "123"] and the id becomes "123".
								string[] idObject = idVariable.Remove(idVariable.Length - 1).Split('=');
								if (idObject.Length > 1)
								{
									parentObjectId = idObject[1];
									returnParentObjectId = parentObjectId;
								}
							}
							logger.ExtendLog("GetParentObjectId() function : parentObjectId= " + parentObjectId);

							Regex regexObj1 = new Regex(@"NorroroMOEPublishStatus=\d+;", RegexOptions.IgnoreCase);
							matchResults = regexObj1.Match(scriptInnerHTML);
							if (matchResults.Success)
							{
								string publishStatusVariable = matchResults.ToString();
								// Same shape as the parent id: "NorroroMOEPublishStatus=1;"
								// yields "1" as the publish status.
								string[] publishStatusObject = publishStatusVariable.Remove(publishStatusVariable.Length - 1).Split('=');
								if (publishStatusObject.Length > 1)
								{
									publishStatus = publishStatusObject[1];
								}
							}

							// The whole assignment is matched first, then the quoted part is taken
							// from it, the quotes are stripped, and the value is read as Base64
							// and decoded as UTF-8 text.
							Regex regexObj2 = new Regex(@"NorroroMOEItemInfo='[a-z0-9A-Z+/=]*';", RegexOptions.IgnoreCase);
							matchResults = regexObj2.Match(scriptInnerHTML);
							if (matchResults.Success)
							{
								string itemInfoVariable = matchResults.ToString();
								Regex regexObj3 = new Regex(@"'[a-z0-9A-Z+/=]*'");
								matchResults = regexObj3.Match(itemInfoVariable);
								itemInformation = matchResults.ToString();
								itemInformation = itemInformation.Substring(1);
								itemInformation = itemInformation.Remove(itemInformation.Length - 1);
								byte[] tempArray = Convert.FromBase64String(itemInformation);
								itemInformation = Encoding.UTF8.GetString(tempArray);
							}
							logger.ExtendLog("GetParentObjectId() function : title= " + itemInformation);

							//When it fails to get value of parentObjectId, we always delete the files.
							if (string.IsNullOrEmpty(returnParentObjectId))
							{
								Utils.ShowMessage(String.Format(MessageResource.InvalidParentObjectId, localTerm), IconType.Icon_Info);
								outlookMail.DeleteFolderAndFiles(outlookMail.UploadDirectory);
							}
						}
					}
				}
			}
			logger.ExtendLog("GetParentObjectId() function end: url= " + url);
			return returnParentObjectId;
		}

		/// <summary>
		/// Runs StartUpload between two log lines, so it has the same flags and conditions.
		/// </summary>
		private void Browser_OnComplete(object sender, ref object e)
		{
			logger.ExtendLog("Browser_OnComplete() Start URL=" + Browser.Url);
			StartUpload();
			logger.ExtendLog("Browser_OnComplete() End");
		}

		/// <summary>
		/// Runs from the browser's upload check and from Browser_Close. It uploads only once per
		/// navigation and only after a parent id is found. The flag is set on the calling thread
		/// right after the thread starts, so a second call arriving later does nothing.
		/// </summary>
		private void StartUpload()
		{
			if (!hasBeenUploaded
				 && willBeUploaded)
			{
				//Get url from web browser
				string inUrl = Browser.Url;

				if (outlookMail.NeededUpload == true)
				{
					string parentObjectId = GetParentObjectId(inUrl);
					logger.ExtendLog("StartUpload() parentObjectId = " + parentObjectId);
					if (!string.IsNullOrEmpty(parentObjectId))
					{
						// A background thread keeps the browser responsive during the upload and
						// does not keep the process alive at exit.
						Thread bgUploadThread = new Thread(new ThreadStart(UploadAttachment));
						bgUploadThread.IsBackground = true; //make sure the thread will be closed when the main thread complete.
						bgUploadThread.Start();
						hasBeenUploaded = true;
					}
				}
			}
		}

		/// <summary>
		/// Runs on the upload thread. It logs in once, uploads the attachments in order, stops at
		/// the first attachment that fails, and then removes the upload folder whether or not the
		/// upload succeeded.
		/// </summary>
		private void UploadAttachment()
		{
			logger.ExtendLog("UploadAttachment() function Start");

			if (outlookMail.Attachments != null
				&& outlookMail.Attachments.Count > 0)
			{
				//pre-login
				string loginUrl = AIFOManager.GetURL(Constant.PreLoginUrlStr);
				loginUrl = Utils.AppendRequestTypeInURL(Constant.RequestSystem, loginUrl);

				logger.ExtendLog("UploadAttachment IE start URL=" + loginUrl);

				// The same HttpRequest is used for the pre-login and for every upload, so the
				// uploads run in the session the pre-login opened.
				HttpRequest httpRequest = new HttpRequest();
				bool loginSuccess = TryToPreLogin(loginUrl, httpRequest);

				if (loginSuccess)
				{
					string uploadUrl = AIFOManager.GetURL(Constant.ServiceTicketUploadURL);
					//Post all the attchments which are uploaded.
					for (int i = 0; i < outlookMail.Attachments.Count; i++)
					{
						Attachment attach = outlookMail.Attachments[i];
						// Each attachment is retried up to the configured count before the loop
						// gives up.
						bool success = TryToUploadAttachments(uploadUrl, httpRequest, attach);
						if (success)
						{
							//Logging
							logger.ExtendLog("Upload File= " + attach.FileName);
						}
						else
						{
							Utils.ShowMessage(String.Format(MessageResource.UploadFailed, localTerm, itemInformation), IconType.Icon_Error);
							logger.BasicLog(string.Format("Server side save attachment error: parentObjectId={0}, title={1}", parentObjectId, itemInformation));
							break;
						}
					}
				}
				else
				{
					Utils.ShowMessage(String.Format(MessageResource.UploadFailed, localTerm, itemInformation), IconType.Icon_Error);
				}

				// Removes the prepared files even after a failed login.
				outlookMail.DeleteFolderAndFiles(outlookMail.UploadDirectory);
			}
			logger.ExtendLog("UploadAttachment() function End");
		}

		/// <summary>
		/// The window is hidden before the message is shown, then quit, so a failed page is not
		/// left open. The status code is logged as an integer.
		/// </summary>
		private void Browser_NavigateError(object webBrowser, ref object url, ref object frame, ref object statusCode, ref bool cancel)
		{
			Browser.Hide();
			logger.ExtendLog("Browser_NavigateError URL = " + url.ToString());
			logger.ExtendLog("Browser_NavigateError StatusCode = " + Convert.ToInt32(statusCode));
			Utils.ShowMessage(MessageResource.NavigateError, IconType.Icon_Error);
			Browser.Quit();
		}

		/// <summary>
		/// Width and height come from the menu's DisplayWidth and DispalyHeight attributes;
		/// int.Parse throws if either is missing or not a number. "Home" menus get only the error
		/// handler.
		/// </summary>
		private Browser SetupBrowser(Menu menu)
		{
			Browser browser = BrowserFactory.GetDefaultBrowser();
			browser.SetBrowserSize(int.Parse(menu.GetAttribute("DisplayWidth")), int.Parse(menu.GetAttribute("DispalyHeight")));
			if (!menu.GetAttribute("DisplayType").Equals("Home"))
			{
				browser.AddCloseHandler(this.Browser_Close);
				browser.AddCheckForUpload(this.StartUpload);
			}
			browser.AddErrorHandler(this.Browser_NavigateError);
			return browser;
		}

		/// <summary>
		/// As a side effect, a non-empty UploadAttachmentType becomes the destination sent with
		/// every upload.
		/// </summary>
		private bool IsAttachmentUploadedMenu(Menu menu)
		{
			bool uploadAttachment = false;
			if (menu != null)
			{
				string uploadTo = menu.GetAttribute("UploadAttachmentType");
				if (!string.IsNullOrEmpty(uploadTo))
				{
					uploadAttachment = true;
					uploadDestinationType = uploadTo;
				}
			}
			return uploadAttachment;
		}

		/// <summary>
		/// Returns an empty string for a null menu.
		/// </summary>
		private string GetLocalTerm(Menu menu)
		{
			string returnLocalTerm = string.Empty;
			if (menu != null)
			{
				returnLocalTerm = menu.GetAttribute("LocalTerm").ToString();
			}
			return returnLocalTerm;
		}

		//Get an alert message dynamically according to a special menu command.
		private string GetAlertMessage(Menu menu, string key)
		{
			string returnMessage = string.Empty;
			if (menu != null
				&& !string.IsNullOrEmpty(key))
			{
				string noteType = string.Empty;
				string menuName = menu.GetAttribute("Name").ToString();
				string localTerm = menu.GetAttribute("LocalTerm").ToString();

				if (!string.IsNullOrEmpty(menuName)
					&& !string.IsNullOrEmpty(localTerm))
				{
					switch (key)
					{
						case "UploadAttachments":
							string publishToAllUser = MessageResource.PublishToAllUser;
							// Names are compared in lowercase, so "AddTicketNoteFromEmail" in any
							// letter case matches; the three note menus get no publish-to-all
							// text.
							if (menuName.ToLower() == "addprojectnotefromemail" || menuName.ToLower() == "addtasknotefromemail" || menuName.ToLower() == "addticketnotefromemail")
							{
								publishToAllUser = string.Empty;
							}
							if (menuName.ToLower() == "addticketnotefromemail")
							{
								returnMessage = String.Format(MessageResource.UploadAttachmentsForTicketNote, publishToAllUser);
							}
							else
							{
								returnMessage = String.Format(MessageResource.UploadAttachments, localTerm, localTerm, localTerm, publishToAllUser);
							}
							break;
						case "ExceedCombinedFileSize":
							noteType = localTerm;
							if (menuName.ToLower() == "addticketnotefromemail")
							{
								noteType = "ticket note";
							}
							// The batch limit is shown in megabytes with integer division, so
							// 5242880 shows as 5.
							returnMessage = String.Format(MessageResource.ExceedCombinedFileSize, Constant.BatchFileSize / (1024 * 1024), localTerm, localTerm, noteType);
							break;
						case "GetUploadedAttachmentFailed":
							noteType = localTerm;
							if (menuName.ToLower() == "addticketnotefromemail")
							{
								noteType = "ticket note";
							}
							returnMessage = String.Format(MessageResource.GetUploadedAttachmentFailed, noteType);
							break;
						default:
							break;
					}
				}
			}
			return returnMessage;
		}
		/// <summary>
		/// Tries up to UploadAttachmentMaxRetryCount times and stops at the first success. With a
		/// count of 3, a failure followed by a success makes two calls and returns true. A count of
		/// 0 returns false without calling.
		/// </summary>
		private bool TryToPreLogin(string loginUrl, HttpRequest request)
		{
			bool loginStatus = false;
			for (int i = 0; i < Constant.UploadAttachmentMaxRetryCount; i++)
			{
				loginStatus = request.PreLogin(loginUrl);
				if (loginStatus)
				{
					break;
				}
			}

			return loginStatus;
		}
		/// <summary>
		/// Retries one attachment in the same way, sending the parent id, destination type and
		/// publish status stored in the fields.
		/// </summary>
		private bool TryToUploadAttachments(string uploadUrl, HttpRequest request, Attachment attach)
		{
			bool uploadSucceeded = false;
			for (int i = 0; i < Constant.UploadAttachmentMaxRetryCount; i++)
			{
				uploadSucceeded = request.UploadAttachments(uploadUrl, attach.FileName, attach.Zipped, parentObjectId, uploadDestinationType, publishStatus);
				if (uploadSucceeded)
				{
					break;
				}
			}
			return uploadSucceeded;
		}

		private string GetDomain(string username)
		{
			int ixSeparator = username.IndexOf("@");
			if (ixSeparator <= 0)
			{
				return string.Empty;
			}

			return username.Substring(ixSeparator + 1);
		}
	}
}
