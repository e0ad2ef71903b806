/*
 * Shows a catalogue of downloadable asset packages behind an email login or registration form.
 * Until the manager holds an email, OnGUI shows only the form. Login and Register send a request
 * and handle the reply in a callback registered together with its isDone check, storing the email
 * on success. After sign-in, the first OnGUI starts fetching the XML catalogue; its callback
 * parses it, has LoadTextures request one preview per package, and sets finished so DrawGUIfromXML
 * can draw a button grid. Clicking a button downloads that package, writes it under the project's
 * Assets folder and imports it, with a progress bar and Cancel button shown meanwhile.
 */
using UnityEngine;
using UnityEditor;
using System;
using System.IO;
using GameDrawEditor;
using System.Xml;
using Random=UnityEngine.Random;
using GameDraw;

public class WarehouseWindow : EditorWindow {
	
	
	
	/// <summary>
	/// Set as soon as the catalogue request is started, so OnGUI sends it only once.
	/// </summary>
	private bool loaded = false;
	private bool finished = false;
	private bool packageDownloading = false;
	private string text = "";
	/// <summary>
	/// True while a login or registration reply is pending, and used to disable the form.
	/// </summary>
	private bool registering = false;
	private string name = "";
	private string email = "";
	private int selectedOption = 0;
	private int invoice = 0;
	private GUIStyle registerStyle;
	private GUIStyle registerBodyStyle;
	private string[] options = new string[] {"Login","Register"};
	private WWW w;
	private WWW downloader;
	private XmlDocument xm = new XmlDocument();
	public GUIStyle style;
	private Vector2 scrollPos;
	/// <summary>
	/// One slot per package entry, in the same order DrawGUIfromXML walks the entries. A slot stays
	/// null until its image arrives.
	/// </summary>
	private Texture2D[] previews;
	
	[MenuItem("GameDraw/Warehouse", priority = 36)]
	public static void Init () {
		GameDrawAnalytics.LogPage("Warehouse");
		// Passing typeof(SceneView) docks the window beside the scene view's tab.
		WarehouseWindow window = EditorWindow.GetWindow<WarehouseWindow>( typeof(SceneView));
		window.style = new GUIStyle();
		window.title = "SOLRABEX Assets";
		window.style.alignment = TextAnchor.MiddleCenter;
		window.style.fontStyle = FontStyle.Bold;
		window.InitStyle();
	}
	
	private void InitStyle()
	{
		registerStyle = new GUIStyle();
		registerStyle.normal.textColor = Color.gray;
		registerStyle.alignment = TextAnchor.MiddleCenter;
		registerStyle.fontStyle = FontStyle.Bold;
		registerStyle.fontSize = 14;
		registerBodyStyle = new GUIStyle();
		registerBodyStyle.fontStyle = FontStyle.Bold;
		registerBodyStyle.alignment = TextAnchor.MiddleCenter;
		registerBodyStyle.wordWrap = true;
	}

	/// <summary>
	/// Validates the address, sends the request and keeps registering set until the reply arrives.
	/// A reply containing "Logged" stores the email only if the Login tab is still selected.
	/// "Error" or "Failed" asks the user to register, and any other reply just ends the pending
	/// state.
	/// </summary>
	private void Login()
	{
		if(!WelcomeScreen.IsEmail(email))
		{
			EditorUtility.DisplayDialog("Error", "The email address you entered is not a valid email address", "OK");
			return;
		}
		
		string url = "http://www.warehouse-host.example/AssetWarehouse/Login.aspx?Email="+email.Trim();
		
		WWW downloader = new WWW(url);
		
		registering = true;
		ContinuationManager.Add(()=>{return downloader.isDone;},()=>{
			
			
			if(downloader.text.Contains("Logged"))
			{
				if(selectedOption == 0)
				{
					GameDraw.GDManager.getManager().email = email;
					email = "";
					name = "";
					ShowNotification(new GUIContent("Logged in Successfully."));
				}
			}
			else if(downloader.text.Contains("Error")||downloader.text.Contains("Failed"))
			{
				ShowNotification(new GUIContent("This email is not registered, please register.."));
			}
			
			registering = false;
		});
		
	}

	private void Register()
	{
		
		if(!WelcomeScreen.IsEmail(email))
		{
			EditorUtility.DisplayDialog("Error", "The email address you entered is not a valid email address", "OK");
			return;
		}
		
		string url = "http://www.warehouse-host.example/AssetWarehouse/Register.aspx?Email="+email+"&Name="+name+"&InvoiceID="+invoice;
		
		// Spaces become '+' so names and addresses with spaces fit in the query string, for
		// example "Ann Lee" becomes "Ann+Lee".
		url = url.Replace(" ","+");
		
		WWW downloader = new WWW(url);
		
		registering = true;
		ContinuationManager.Add(()=>{return downloader.isDone;},()=>{
			
			
			// A "Failed" reply counts as a successful login when the Login tab is selected;
			// otherwise it is reported as an already registered email.
			if(downloader.text.Contains("Registered"))
			{
				GameDraw.GDManager.getManager().email = email;
				email = "";
				name = "";
				ShowNotification(new GUIContent("Registered Successfully."));
			}
			else if(downloader.text.Contains("Failed"))
			{
				if(selectedOption == 0)
				{
					GameDraw.GDManager.getManager().email = email;
					email = "";
					name = "";
					ShowNotification(new GUIContent("Logged in Successfully."));
				}
				else
				{
					ShowNotification(new GUIContent("Could not register this email, email already registered."));
				}
			}
			else if(downloader.text.Contains("Error"))
			{
				ShowNotification(new GUIContent("An error occured while registering, please try later."));
			}
			
			registering = false;
		});
		
	}
	
	void OnGUI () {

		// Keys 1 to 4 focus the scene view at that position when that many exist. For example,
		// pressing 3 with only two scene views open does nothing.
		if(Event.current.keyCode == KeyCode.Alpha1)
		{
			if(SceneView.sceneViews.Count >= 1)
			{
				SceneView v = SceneView.sceneViews[0] as SceneView;
				v.Focus();
			}
		}
		else if(Event.current.keyCode == KeyCode.Alpha2)
		{
			if(SceneView.sceneViews.Count >= 2)
			{
				SceneView v = SceneView.sceneViews[1] as SceneView;
				v.Focus();
			}
		}
		else if(Event.current.keyCode == KeyCode.Alpha3)
		{
			if(SceneView.sceneViews.Count >= 3)
			{
				SceneView v = SceneView.sceneViews[2] as SceneView;
				v.Focus();
			}
		}
		else if(Event.current.keyCode == KeyCode.Alpha4)
		{
			if(SceneView.sceneViews.Count >= 4)
			{
				SceneView v = SceneView.sceneViews[3] as SceneView;
				v.Focus();
			}
		}

		// Without a stored email, only the form is drawn and the method returns, so the catalogue
		// is never requested before sign-in.
		if(GameDraw.GDManager.getManager().email == null||GameDraw.GDManager.getManager().email == string.Empty)
		{	
			Texture2D background = new Texture2D(1,1);
			background.SetPixel(0,0,new Color(0.6f,0.6f,0.6f,0.3f));
			background.Apply();
			selectedOption = GUI.SelectionGrid(new Rect(Screen.width/2-125,Screen.height/2-130 ,190,25), selectedOption, options, 2);
			if(selectedOption == 0)
			{
				GUI.DrawTexture(new Rect(Screen.width/2-125,Screen.height/2-100,190,250),background);
				GUI.Label(new Rect(Screen.width/2-125,Screen.height/2-100,190,30),"Login",registerStyle);
				GUI.TextArea(new Rect(Screen.width/2-125,Screen.height/2-70,190,60),"Login with your registered email address to get access to FREE assets.",registerBodyStyle);
				// Disabling GUI greys out the fields and button while a reply is pending. It is
				// turned back on after the form so later GUI is not left disabled.
				if(registering)
				{
					GUI.enabled = false;
				}
				GUI.Label(new Rect(Screen.width/2-120,Screen.height/2+20,40,20),"E-mail");
				email = GUI.TextField(new Rect(Screen.width/2-75,Screen.height/2+20,130,20),email);
				if(GUI.Button(new Rect(Screen.width/2-75,Screen.height/2+80,100,20),"Login"))
				{
					Login();
				}
			}
			else if(selectedOption == 1)
			{
				GUI.DrawTexture(new Rect(Screen.width/2-125,Screen.height/2-100,190,250),background);
				GUI.Label(new Rect(Screen.width/2-125,Screen.height/2-100,190,30),"Not Registered?",registerStyle);
				GUI.TextArea(new Rect(Screen.width/2-125,Screen.height/2-70,190,60),"Get access to FREE assets provided by Northwind Studio for all GameDraw users.",registerBodyStyle);
				if(registering)
				{
					GUI.enabled = false;
				}
				GUI.Label(new Rect(Screen.width/2-120,Screen.height/2,40,20),"Name");
				name = GUI.TextField(new Rect(Screen.width/2-70,Screen.height/2,130,20),name);
				GUI.Label(new Rect(Screen.width/2-120,Screen.height/2+40,40,20),"E-mail");
				email = GUI.TextField(new Rect(Screen.width/2-70,Screen.height/2+40,130,20),email);
				GUI.Label(new Rect(Screen.width/2-120,Screen.height/2+80,50,20),"Invoice");
				invoice = EditorGUI.IntField(new Rect(Screen.width/2-70,Screen.height/2+80,100,20),invoice);
				if(GUI.Button(new Rect(Screen.width/2-75,Screen.height/2+120,100,20),"Register Now"))
				{
					Register();
				}
			}
		
		
			GUI.enabled = true;
			return;
		}
		
		if(!loaded)
		{
			w = new WWW("http://www.warehouse-host.example/AssetWarehouse/Preview/Default.aspx");
			loaded = true;
			ContinuationManager.Add(()=>{return w.isDone;},()=>{
				text = w.text;
				// Parsing must come before LoadTextures, which walks xm. finished is set last so
				// drawing waits until the previews array exists.
				xm.LoadXml(text);
				LoadTextures();
				finished = true;
			});
		}
		else
		{
			if(!finished)
			{
				ShowNotification(new GUIContent("Loading Content.."));
			}
			DrawGUIfromXML();
		}
	}
	
	/// <summary>
	/// Walks the top-level nodes and sizes previews to the child count of a node that has children.
	/// It requests a preview for each entry whose first grandchild text contains ".unitypackage",
	/// swapping that extension for ".jpg". k counts only matching entries, so slot numbers line up
	/// with index in DrawGUIfromXML.
	/// </summary>
	private void LoadTextures()
	{
		int k = 0;
		foreach(System.Xml.XmlNode node in xm.ChildNodes)
		{	
			if(node.HasChildNodes)
			{
				previews = new Texture2D[node.ChildNodes.Count];
				foreach(System.Xml.XmlNode item in node.ChildNodes)
				{
					if(item.FirstChild.HasChildNodes && item.FirstChild.FirstChild.InnerText.Contains(".unitypackage"))
					{
						WWW previewRequest = new WWW("http://www.warehouse-host.example/AssetWarehouse/Default.aspx?File="+item.FirstChild.FirstChild.InnerText.Replace(".unitypackage",".jpg"));
						// Each callback captures its own copy of k, so it writes to its own slot
						// rather than the final value of k.
						int localIteration = k;
						ContinuationManager.Add(()=>{return previewRequest.isDone;}, ()=>{
							previews[localIteration] = previewRequest.texture;
						});
						k++;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Drops queued callbacks when the window is disabled.
	/// </summary>
	void OnDisable () {
		ContinuationManager.Clear();
	}
	
	private void DrawGUIfromXML()
	{
		
		
		// Recorded before drawing so the progress overlay appears only if a download was running
		// when this pass began, with the grid disabled meanwhile.
		bool didPackageDownload = false;

		if(packageDownloading)
		{
			didPackageDownload = true;
			GUI.enabled = false;
		}
		else
		{
			GUI.enabled = true;
		}
		
		
		if(finished)
		{
			int width = 120;
			// Each cell is 120 pixels wide plus a 20-pixel gap, giving one column per 140 pixels
			// and at least one column. For example, with a 600-pixel width there are 4 columns,
			// and index 5 lands at column 1, row 1: x = 150, y = 180, label y = 300.
			int column = Mathf.Max(1, Screen.width/140);
			int index = 0;
			
			foreach(System.Xml.XmlNode node in xm.ChildNodes)
			{	
				if(node.HasChildNodes)
				{
					// The scroll content grows by 120 pixels per catalogue child.
					scrollPos = GUI.BeginScrollView(new Rect(0,0,Screen.width,Screen.height),scrollPos,new Rect(0,0,Screen.width,Screen.height+120*node.ChildNodes.Count));
					GUI.Label(new Rect(10,10,Screen.width,15),"Click on a package below to download it,note that all packages comes with high resoultion textures and all necessary files for modifications.");
					foreach(System.Xml.XmlNode item in node.ChildNodes)
					{
						if(item.FirstChild.HasChildNodes && item.FirstChild.FirstChild.InnerText.Contains(".unitypackage"))
						{
							if(previews[index] != null)
							{
								if(GUI.Button(new Rect(10+index%column*(width+20),40+(Mathf.CeilToInt(index/(column))*(width+20)),width,width),previews[index]))
								{
									DownloadPackage(item.FirstChild.FirstChild.InnerText);
								}
							}
							else
							{
								if(GUI.Button(new Rect(10+index%column*(width+20),40+(Mathf.CeilToInt(index/(column))*(width+20)),width,width),"Loading.."))
								{
									DownloadPackage(item.FirstChild.FirstChild.InnerText);
								}
							}
							GUI.Label(new Rect(10+index%column*(width+20),160+(Mathf.CeilToInt(index/(column))*(width+20)),width,20),item.FirstChild.FirstChild.InnerText.Replace(".unitypackage",""),style);
							index++;
						}
					}
					GUI.EndScrollView();
				}
			}
		}
		
		if(didPackageDownload)
		{
			GUI.enabled = true;
			// GUI is re-enabled so the Cancel button stays clickable. Progress is shown as a
			// percentage rounded to two places, for example 0.4567 becomes 45.67%, and the Repaint
			// below keeps the bar updating.
			EditorGUI.ProgressBar(new Rect(Screen.width/2-150,Screen.height/2-30,300,40),downloader.progress,"Download Progress ( "+Math.Round((downloader.progress*100),2)+"% )");
			if(GUI.Button(new Rect(Screen.width/2-25,Screen.height/2+25,50,20),"Cancel"))
			{
				// Cancel clears every queued callback, not just this download's, before disposing
				// the request.
				ContinuationManager.Clear();
				downloader.Dispose();
				packageDownloading = false;
			}
			
			Repaint();
		}
		
	}
	
	/// <summary>
	/// Sets the downloading flag and starts the request. On completion, the callback creates the
	/// folder if needed, writes the bytes to a fixed temporary file, opens the interactive import
	/// dialog and clears the flag. The analytics page is logged as soon as the request starts, not
	/// when it completes.
	/// </summary>
	private void DownloadPackage(string package)
	{
		try
		{
			packageDownloading = true;
			downloader = new WWW("http://www.warehouse-host.example/AssetWarehouse/Default.aspx?File=" + package);
			
			ContinuationManager.Add(()=>{return downloader.isDone;}, ()=>{
				if(!Directory.Exists(Application.dataPath + "/SOLRABEXAssets"))
				{
					Directory.CreateDirectory(Application.dataPath + "/SOLRABEXAssets");
				}
				// The file name is fixed, so each download overwrites the previous one.
				File.WriteAllBytes(Application.dataPath + "/SOLRABEXAssets/temp.unitypackage",downloader.bytes);
				AssetDatabase.ImportPackage(Application.dataPath + "/SOLRABEXAssets/temp.unitypackage",true);
				packageDownloading = false;
				Repaint();
			});

			GameDrawAnalytics.LogPage(package.Replace(".unitypackage",""));
		}
		catch
		{
			
		}
	}
}
