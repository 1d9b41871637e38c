/*
 * Runs an ear-training screen: at start it places the scroll arrows at the screen edges, works out
 * how far the keyboard may scroll, copies the saved settings row from the SQLite database onto the
 * toggle sprites and the note-count slider, and picks a first set of notes. Update turns mouse
 * input into toggle changes written back to the configurazione row, keyboard scrolling by arrow or
 * drag, and key presses. A played key is scored against selectorArr. recuperaSuoni chooses the
 * notes into risultati, and playSuoni/playSuoniIE play them and refill selectorArr, so selection
 * must come before playback and playback before scoring. Much state is read back from the scene:
 * toggle sprite ids, the "notegroup" label text, and the z of the disable overlays.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class funzioni : MonoBehaviour
{    
	/// <summary>
	/// Endpoints of the keyboard's Lerp in Update; they are set equal to stop the keyboard where it
	/// is.
	/// </summary>
	private Vector3 startPosition;
	private Vector3 targetPosition;
	/// <summary>
	/// Lerp fraction, reset to 0 whenever a new move starts and raised by 2 per second, so a move
	/// takes about half a second.
	/// </summary>
	private float posizioneMovimento;
	/// <summary>
	/// Name of the key object under the current press, or empty when the press did not start on a
	/// key.
	/// </summary>
	private string notaSelect;
	/// <summary>
	/// Colour the pressed key had before its highlight, restored on release or by
	/// cambiaColoreNomeTime.
	/// </summary>
	private Color notaColor;
	public GameObject tastiera;
	public GameObject verde;
	public GameObject rosso;
	private SqliteDatabase sqlDB;
	/// <summary>
	/// Notes chosen by recuperaSuoni for the current round; null until the first selection.
	/// </summary>
	private DataTable risultati;
	/// <summary>
	/// Integer ids of the round's notes not yet hit; filled by playSuoniIE and shrunk by suonaNota
	/// on each correct press.
	/// </summary>
	private ArrayList selectorArr;
	/// <summary>
	/// 0 when no arrow is held, 1 while "back" is held, 2 while "next" is held.
	/// </summary>
	private int clickEffettuato;
	/// <summary>
	/// Frames an arrow has been held; at 15 or more the release stops the keyboard where it is.
	/// </summary>
	private int enterinpress;
	public GameObject puntoLeft;
	public GameObject puntoRight;
	/// <summary>
	/// Upper (back) and lower (next) x limits for the keyboard; setPosizioneElementi overwrites
	/// both at start.
	/// </summary>
	public float endLeft = -1.5f;
	public float endRight = -10.9f;
	/// <summary>
	/// Key presses made in the current round; the result popup opens once it reaches
	/// maxConteggioTentativi.
	/// </summary>
	private int conteggioTentativi;
	private int maxConteggioTentativi;
	/// <summary>
	/// Frames the mouse has been held on a key; 10 separates a tap from a hold, and 20 marks that
	/// the note already played or a drag began.
	/// </summary>
	private int conteggioDrag;
	/// <summary>
	/// World point of the press; the drag starts only once the pointer moves more than 0.1 from it
	/// in x.
	/// </summary>
	private Vector3 posizionePrecedente;
	/// <summary>
	/// Last recorded drag point, or zero before the drag has begun.
	/// </summary>
	private Vector3 differencePosizionePrecedente;
	/// <summary>
	/// Stays 0 until the first mouse press, so changeValueSlider ignores calls that arrive before
	/// any press.
	/// </summary>
	private int changeValueSliderEnable;
	/// <summary>
	/// Sources of the notes last played, stopped before the next playback.
	/// </summary>
	private AudioSource[] audioTmp;
	/// <summary>
	/// Playbacks requested but not yet started; only the most recent one plays.
	/// </summary>
	private int contClickPlay;
	/// <summary>
	/// 7 in single-note mode and 3 in chord mode; chooses how changeValueSlider maps the slider
	/// value to a note count.
	/// </summary>
	private int moltiplicatoreSlider;
	/// <summary>
	/// Picks recorded in all-notes mode and the SQL list of quoted ids to exclude; starting at "''"
	/// keeps "id not in ('')" valid before any pick.
	/// </summary>
	private int conteggioNoteSelect;
	private string filtroNoteSelect;
	
	// Use this for initialization
	void Start ()
	{			
		Debug.Log("schermo = " + Screen.width);			
		// Runs first so that endLeft and endRight are known before any move can be requested.
		setPosizioneElementi();				
		
		contClickPlay = 0;
		conteggioNoteSelect = 0;
		filtroNoteSelect = "''";
		selectorArr = new ArrayList();
		
		float screenRatio = (float)Screen.width/Screen.height;
		screenRatio = (float)Math.Round(screenRatio,3);
		Debug.Log("risoluzione = " + screenRatio);
		Debug.Log("calcolo = " + Camera.main.ScreenToWorldPoint(new Vector3(0, Screen.height, -10.0f)));
		posizioneMovimento = 0.0F;
		notaSelect = string.Empty;		
		conteggioTentativi = 0;
		maxConteggioTentativi = 1;
		conteggioDrag = 0;
		changeValueSliderEnable = 0;
		posizionePrecedente = Vector3.zero;
		differencePosizionePrecedente = Vector3.zero;
		// Start and target equal the current position, so Update's Lerp leaves the keyboard still
		// until a move is requested.
		startPosition = tastiera.transform.position;
        targetPosition = tastiera.transform.position;
		// Both calls below need the database, and recuperaSuoni parses the count from the label
		// that setConfigurazioni writes, so this order must hold.
		sqlDB = new SqliteDatabase("ear.sqlite");	
		setConfigurazioni();		
		recuperaSuoni();				
	}
	
	private Rect ToScreenSpace(Bounds bounds, Camera camera) {
		Vector3 bottomLeft = camera.WorldToScreenPoint (new Vector3 (bounds.min.x, bounds.min.y, 0f));
		Vector3 topRight = camera.WorldToScreenPoint (new Vector3 (bounds.max.x, bounds.min.y, 0f));
		return new Rect (bottomLeft.x, Screen.height - bottomLeft.y, topRight.x - bottomLeft.x, bottomLeft.y - topRight.y);
	}
	
	/// <summary>
	/// Puts "back" 20 pixels from the left edge and "next" 20 pixels from the right, keeping their
	/// y and z. It then derives the scroll limits from how far puntoLeft and puntoRight lie past
	/// the visible edges.
	/// </summary>
	private void setPosizioneElementi() {
		Vector3 posizioneOrigine = camera.ScreenToWorldPoint(new Vector3(20, 0, 0));
        GameObject back = GameObject.Find("back");
        back.transform.position = new Vector3(posizioneOrigine.x, back.transform.position.y, back.transform.position.z);
		posizioneOrigine = camera.ScreenToWorldPoint(new Vector3((Screen.width-20), 0, 0));
		GameObject next = GameObject.Find("next");
        next.transform.position = new Vector3(posizioneOrigine.x, next.transform.position.y, next.transform.position.z);
		posizioneOrigine = camera.ScreenToWorldPoint(new Vector3(0, 0, 0));
		Debug.Log(posizioneOrigine);
		Debug.Log(puntoLeft.transform.position);
		// Example: keyboard x 0, puntoLeft x -8, left edge -5 gives endLeft = 0 + (8 - 5) = 3.
		endLeft = tastiera.transform.position.x + (Mathf.Abs(puntoLeft.transform.position.x) - Mathf.Abs(posizioneOrigine.x));
		posizioneOrigine = camera.ScreenToWorldPoint(new Vector3((Screen.width), 0, 0));
		// Example: keyboard x 0, puntoRight x 12, right edge 5 gives endRight = 0 - (12 - 5) = -7.
		endRight = tastiera.transform.position.x - (Mathf.Abs(puntoRight.transform.position.x) - Mathf.Abs(posizioneOrigine.x));
	}
	
	private void setConfigurazioni() {
		// Reads settings row id 1; playit, chromatic, allnote and chords are compared with 1 as
		// on/off flags, and numero is the saved note count.
		DataTable sliderState = sqlDB.ExecuteQuery("SELECT playit, held, chromatic, numero, allnote, chords from configurazione where id=1");
		tk2dSprite buttonClass = GameObject.Find("Slider1Play").GetComponent<tk2dSprite>();
		if ((int)sliderState.Rows[0]["playit"] == 1) {				
			buttonClass.spriteId = buttonClass.GetSpriteIdByName("on");
		}else{
			buttonClass.spriteId = buttonClass.GetSpriteIdByName("off");
		}
		buttonClass = GameObject.Find("Slider3").GetComponent<tk2dSprite>();
		Debug.Log("chromatic = " + sliderState.Rows[0]["chromatic"]);
		if ((int)sliderState.Rows[0]["chromatic"] == 1) {				
			buttonClass.spriteId = buttonClass.GetSpriteIdByName("on");
		}else{
			buttonClass.spriteId = buttonClass.GetSpriteIdByName("off");
		}
		tk2dSprite buttonAllGroupClass = GameObject.Find("SliderAllPlay").GetComponent<tk2dSprite>();
		Debug.Log("SliderAllPlay = " + sliderState.Rows[0]["allnote"]);
		if ((int)sliderState.Rows[0]["allnote"] == 1) {
			buttonAllGroupClass.spriteId = buttonClass.GetSpriteIdByName("on");
		}else{
			buttonAllGroupClass.spriteId = buttonClass.GetSpriteIdByName("off");			
		    // With all-notes off the two overlays come forward to z -2.5; suonaNota and
		    // cambiaColoreNomeTime treat any z above -10 as blocking.
		    GameObject disable1 = GameObject.Find("DisablePulsanti1");
		    disable1.transform.position = new Vector3(disable1.transform.position.x, disable1.transform.position.y, -2.5f);
			GameObject disable2 = GameObject.Find("DisablePulsanti2");
		    disable2.transform.position = new Vector3(disable2.transform.position.x, disable2.transform.position.y, -2.5f);
		}
		tk2dTextMesh textClas = GameObject.Find("notegroup").GetComponent<tk2dTextMesh>();
		Debug.Log("numero = " + sliderState.Rows[0]["numero"]);
		textClas.text = "Note Group (" + sliderState.Rows[0]["numero"] + ")";
		textClas.Commit();
		maxConteggioTentativi = (int)sliderState.Rows[0]["numero"];
		tk2dSprite chordClass = GameObject.Find("Slider4Chors").GetComponent<tk2dSprite>();
		Debug.Log("Slider4Chors = " + sliderState.Rows[0]["chords"]);
		// In chord mode the slider ends read 3 and 4 and the multiplier is 3. A saved count other
		// than 3 or 4 is shown as 3 and the slider reset to 0, without writing numero back.
		if ((int)sliderState.Rows[0]["chords"] == 1) {				
			chordClass.spriteId = buttonClass.GetSpriteIdByName("on");
			moltiplicatoreSlider = 3;
			tk2dTextMesh valueClas = GameObject.Find("1Label").GetComponent<tk2dTextMesh>();
			valueClas.text = "3";
			valueClas.Commit();
			valueClas = GameObject.Find("8Label").GetComponent<tk2dTextMesh>();
			valueClas.text = "4";
			valueClas.Commit();
			tk2dTextMesh textNoteClas = GameObject.Find("notegroup").GetComponent<tk2dTextMesh>();
			if (textNoteClas.text != "Note Group (3)" && textNoteClas.text != "Note Group (4)") {
				textNoteClas.text = "Note Group (3)";
				maxConteggioTentativi = 3;
				tk2dUIScrollbar slider = GameObject.Find("SliderNumero").GetComponent<tk2dUIScrollbar>();
				slider.Value = 0;
				textNoteClas.Commit();
			}
			// buttonClass still refers to Slider3 here, so chord mode also shows chromatic as on.
			buttonClass.spriteId = buttonClass.GetSpriteIdByName("on");
		}else{
			moltiplicatoreSlider = 7;
			chordClass.spriteId = buttonClass.GetSpriteIdByName("off");
		}
		// Places the slider from numero. Chords: 4 gives 1, anything else 0. Single notes: (numero
		// - 1) / 7, e.g. 5 gives 4/7 ≈ 0.571.
		if ((int)sliderState.Rows[0]["chords"] == 1) {
			if ((int)sliderState.Rows[0]["numero"] == 4) {						
				GameObject.Find("SliderNumero").GetComponent<tk2dUIScrollbar>().Value = 1.0F;
			}else{				
				GameObject.Find("SliderNumero").GetComponent<tk2dUIScrollbar>().Value = 0.0F;
			}
		}else{
			Debug.Log("value = " + sliderState.Rows[0]["numero"]);
			if ((int)sliderState.Rows[0]["numero"] == 1) {						
				GameObject.Find("SliderNumero").GetComponent<tk2dUIScrollbar>().Value = 0.0F;
			}else{				
				GameObject.Find("SliderNumero").GetComponent<tk2dUIScrollbar>().Value = ((int)sliderState.Rows[0]["numero"] - 1)/7.0F;
			}
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (Input.GetMouseButtonDown(0)) {			
			// The first press unlocks changeValueSlider; the arrow-hold state is reset for the new
			// press.
			changeValueSliderEnable = 1;
			clickEffettuato = 0;		
			enterinpress = 0;
			RaycastHit rayHit = new RaycastHit();						
			if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out rayHit)) {		
				Debug.Log (rayHit.collider.gameObject.name);
				// The five toggles flip between "on" and "off" sprites and write the matching
				// column of row id 1.
				if (rayHit.collider.gameObject.name == "Slider1Play" || rayHit.collider.gameObject.name == "Slider2" || rayHit.collider.gameObject.name == "Slider3" || rayHit.collider.gameObject.name == "SliderAllPlay" || rayHit.collider.gameObject.name == "Slider4Chors") {
					tk2dSprite buttonClass = rayHit.collider.gameObject.GetComponent<tk2dSprite>();
					if (buttonClass.spriteId == buttonClass.GetSpriteIdByName("on")) {
						tk2dSprite buttonClassTmp = GameObject.Find("Slider4Chors").GetComponent<tk2dSprite>();
						// While chords is on, pressing Slider3 in its on state does nothing, so
						// chromatic stays on in chord mode.
						if (buttonClassTmp.spriteId == buttonClassTmp.GetSpriteIdByName("on") && buttonClass.name == "Slider3") {
						}else {
							buttonClass.spriteId = buttonClass.GetSpriteIdByName("off");
							if (rayHit.collider.gameObject.name == "Slider1Play") {
								sqlDB.ExecuteNonQuery("UPDATE configurazione SET playit = 0 where id=1");
							}else if(rayHit.collider.gameObject.name == "Slider2"){
								sqlDB.ExecuteNonQuery("UPDATE configurazione SET held = 0 where id=1");
							}else if(rayHit.collider.gameObject.name == "Slider3"){
								sqlDB.ExecuteNonQuery("UPDATE configurazione SET chromatic = 0 where id=1");
							}else if(rayHit.collider.gameObject.name == "SliderAllPlay"){
								sqlDB.ExecuteNonQuery("UPDATE configurazione SET allnote = 0 where id=1");
								GameObject disable1 = GameObject.Find("DisablePulsanti1");
                                disable1.transform.position = new Vector3(disable1.transform.position.x, disable1.transform.position.y, -2.5f);
            					GameObject disable2 = GameObject.Find("DisablePulsanti2");
            		            disable2.transform.position = new Vector3(disable2.transform.position.x, disable2.transform.position.y, -2.5f);
							}else if(rayHit.collider.gameObject.name == "Slider4Chors"){
								// Leaving chord mode restores the 1 and 8 end labels and
								// multiplier 7, and moves the slider from the current label, e.g.
								// "Note Group (4)" gives (4 - 1) / 8 = 0.375.
								tk2dTextMesh valueClas = GameObject.Find("1Label").GetComponent<tk2dTextMesh>();
								valueClas.text = "1";
								valueClas.Commit();
								valueClas = GameObject.Find("8Label").GetComponent<tk2dTextMesh>();
								valueClas.text = "8";
								valueClas.Commit();
								moltiplicatoreSlider = 7;
								tk2dUIScrollbar slider = GameObject.Find("SliderNumero").GetComponent<tk2dUIScrollbar>();
								tk2dTextMesh textNoteClas = GameObject.Find("notegroup").GetComponent<tk2dTextMesh>();
								int tmpValueInt = int.Parse(textNoteClas.text.Replace("Note Group (", string.Empty).Replace(")", string.Empty));
								Debug.Log("valore tmp = " + ((tmpValueInt-1)/8.0F));
								slider.Value = (tmpValueInt-1)/8.0F;																	
								sqlDB.ExecuteNonQuery("UPDATE configurazione SET chords = 0 where id=1");
							}
						}
					}else{
						buttonClass.spriteId = buttonClass.GetSpriteIdByName("on");
						if (rayHit.collider.gameObject.name == "Slider1Play") {								
							sqlDB.ExecuteNonQuery("UPDATE configurazione SET playit = 1 where id=1");							
						}else if(rayHit.collider.gameObject.name == "Slider2"){
							sqlDB.ExecuteNonQuery("UPDATE configurazione SET held = 1 where id=1");								
						}else if(rayHit.collider.gameObject.name == "Slider3"){
							sqlDB.ExecuteNonQuery("UPDATE configurazione SET chromatic = 1 where id=1");
						}else if(rayHit.collider.gameObject.name == "SliderAllPlay"){
							sqlDB.ExecuteNonQuery("UPDATE configurazione SET allnote = 1 where id=1");
							// All-notes on sends both overlays back to z -20, behind the -10
							// limit, so every key responds.
							GameObject disable1 = GameObject.Find("DisablePulsanti1");
		                    disable1.transform.position = new Vector3(disable1.transform.position.x, disable1.transform.position.y, -20.0f);
							GameObject disable2 = GameObject.Find("DisablePulsanti2");
		                    disable2.transform.position = new Vector3(disable2.transform.position.x, disable2.transform.position.y, -20.0f);
						}else if(rayHit.collider.gameObject.name == "Slider4Chors"){
							// Entering chord mode mirrors setConfigurazioni: labels 3 and 4, a
							// count forced to 3 unless already 3 or 4, the slider at 0 for 3 and 1
							// for 4, and the Slider3 sprite switched on.
							tk2dTextMesh valueClas = GameObject.Find("1Label").GetComponent<tk2dTextMesh>();
							valueClas.text = "3";
							valueClas.Commit();
							valueClas = GameObject.Find("8Label").GetComponent<tk2dTextMesh>();
							valueClas.text = "4";
							valueClas.Commit();
							moltiplicatoreSlider = 3;
							tk2dTextMesh textNoteClas = GameObject.Find("notegroup").GetComponent<tk2dTextMesh>();
							if (textNoteClas.text != "Note Group (3)" && textNoteClas.text != "Note Group (4)") {
								textNoteClas.text = "Note Group (3)";
								maxConteggioTentativi = 3;
								textNoteClas.Commit();
							}
							tk2dUIScrollbar slider = GameObject.Find("SliderNumero").GetComponent<tk2dUIScrollbar>();
							if (textNoteClas.text == "Note Group (3)") {
								slider.Value = 0.0F;
							}else{ 
								slider.Value = 1.0F;
							}
							sqlDB.ExecuteNonQuery("UPDATE configurazione SET chords = 1 where id=1");
							tk2dSprite chromaticClass = GameObject.Find("Slider3").GetComponent<tk2dSprite>();
							chromaticClass.spriteId = chromaticClass.GetSpriteIdByName("on");
						}
					}
				}else if(rayHit.collider.gameObject.name == "back"){
  					// Moves the keyboard 1 unit in +x, clamped to endLeft; e.g. x 2.5 with endLeft
  					// 3 gives 3.5 > 3, so the target is 3. clickEffettuato keeps the move going
  					// while held.
  					posizioneMovimento = 0.0F;
					startPosition = tastiera.transform.position;
					if (tastiera.transform.position.x + 1.0f > endLeft) {
						targetPosition = new Vector3(endLeft, tastiera.transform.position.y, tastiera.transform.position.z);
					}else{
    					targetPosition = new Vector3(tastiera.transform.position.x + 1.0f, tastiera.transform.position.y, tastiera.transform.position.z);
					}
					clickEffettuato = 1;
				}else if(rayHit.collider.gameObject.name == "next"){
					// Same as "back" in -x, clamped to endRight.
					posizioneMovimento = 0.0F;
					startPosition = tastiera.transform.position;
					if (tastiera.transform.position.x - 1.0f < endRight) {
						targetPosition = new Vector3(endRight, tastiera.transform.position.y, tastiera.transform.position.z);
					}else{
   						targetPosition = new Vector3(tastiera.transform.position.x - 1.0f, tastiera.transform.position.y, tastiera.transform.position.z);		
					}
					clickEffettuato = 2;			
				}else if(rayHit.collider.gameObject.name.IndexOf("nota") >= 0){
					notaSelect = rayHit.collider.gameObject.name;
					notaColor = rayHit.collider.gameObject.GetComponent<tk2dSprite>().color;
					Debug.Log("nota cliccata");
					conteggioDrag = 0;
					differencePosizionePrecedente = Vector3.zero;
					posizionePrecedente = Camera.main.ScreenPointToRay(Input.mousePosition).origin;
				}else if(rayHit.collider.gameObject.name == "button3"){	
					// Plays the clip on button3 itself.
					rayHit.collider.gameObject.GetComponent<AudioSource>().Play();
				}else if(rayHit.collider.gameObject.name == "button1"){
					// button1 replays the current notes; button2 picks new notes first. Both
					// restart the press count for the round.
					conteggioTentativi = 0;
					playSuoni();
				}else if(rayHit.collider.gameObject.name == "button2"){
					conteggioTentativi = 0;
					recuperaSuoni();
					playSuoni();
				}else if(rayHit.collider.gameObject.name == "popupBottone1"){
					// The popup buttons hide it by sending it to z -10, then act like button1 and
					// button2.
					Transform popup = GameObject.Find("popup").transform;			
            		popup.position = new Vector3(popup.position.x, popup.position.y, -10.0f);
					conteggioTentativi = 0;
					playSuoni();
				}else if(rayHit.collider.gameObject.name == "popupBottone2"){
					Transform popup = GameObject.Find("popup").transform;			
            		popup.position = new Vector3(popup.position.x, popup.position.y, -10.0f);
					conteggioTentativi = 0;
					recuperaSuoni();
					playSuoni();
				}else if(rayHit.collider.gameObject.name == "closePopup"){
					Transform popup = GameObject.Find("popup").transform;			
            		popup.position = new Vector3(popup.position.x, popup.position.y, -10.0f);
					Transform popupHelp = GameObject.Find("popupHelp").transform;			
            		popupHelp.position = new Vector3(popupHelp.position.x, popupHelp.position.y, -10.0f);
				}else if(rayHit.collider.gameObject.name == "HelpButton"){
					Transform popupHelp = GameObject.Find("popupHelp").transform;			
            		// Brings the help popup forward to z -2; closePopup sends it back to -10.
            		popupHelp.position = new Vector3(popupHelp.position.x, popupHelp.position.y, -2.0f);
				}
			}			
		} else if (Input.GetMouseButtonUp(0)) {			
			if (notaSelect != string.Empty) {
				// A release with no drag is a tap if held at most 10 frames: the note plays and
				// its colour comes back after 1 second. After a longer hold the note already
				// played, so only the colour is restored.
				if (differencePosizionePrecedente == Vector3.zero) {		
					if (conteggioDrag <= 10) {				
						suonaNota(Input.mousePosition);
						StartCoroutine(cambiaColoreNomeTime(notaSelect, notaColor));
					}else {
						tk2dSprite nota = GameObject.Find(notaSelect).GetComponent<tk2dSprite>();
						nota.color = notaColor;
						nota.Build();
					}
				}
				notaSelect = string.Empty;
			}						
			// An arrow held 15 frames or more stops the keyboard where it is instead of finishing
			// the last step.
			if (enterinpress >= 15) {
        		startPosition = tastiera.transform.position;
				targetPosition = startPosition;
        		posizioneMovimento = 0.0F;
			}
			enterinpress = 0;
			clickEffettuato = 0;
		} else if (Input.GetMouseButton(0)) {						
			if (notaSelect != string.Empty) {
				conteggioDrag++;
				// Between frames 11 and 19 of a hold without dragging the note plays; suonaNota
				// then sets the count to 20, so it plays once.
				if (conteggioDrag > 10 && differencePosizionePrecedente == Vector3.zero && conteggioDrag < 20) {
					suonaNota(Input.mousePosition);
				}else {			
					Vector3 posizioneAttuale = Camera.main.ScreenPointToRay(Input.mousePosition).origin;
					// A drag starts once the pointer is more than 0.1 in x from the press point.
					// The first such frame only records the point and restores the key's colour if
					// already highlighted.
					if (Mathf.Abs(posizionePrecedente.x - posizioneAttuale.x) > 0.1) {
						if (differencePosizionePrecedente != Vector3.zero) {
							// Later frames shift the keyboard by the x change since the last
							// recorded point, clamped to [endRight, endLeft]; e.g. 1.0 to 1.4 adds
							// 0.4. Start and target follow so the Lerp in Update does not pull it
							// back.
							conteggioDrag = 20;
							
							if (tastiera.transform.position.x - (differencePosizionePrecedente.x - posizioneAttuale.x) > endLeft) {
								startPosition = new Vector3(endLeft, tastiera.transform.position.y, tastiera.transform.position.z);
								targetPosition = new Vector3(endLeft, tastiera.transform.position.y, tastiera.transform.position.z);
								tastiera.transform.position = new Vector3(endLeft, tastiera.transform.position.y, tastiera.transform.position.z);
							}else if (tastiera.transform.position.x - (differencePosizionePrecedente.x - posizioneAttuale.x) < endRight) {
								startPosition = new Vector3(endRight, tastiera.transform.position.y, tastiera.transform.position.z);
								targetPosition = new Vector3(endRight, tastiera.transform.position.y, tastiera.transform.position.z);
								tastiera.transform.position = new Vector3(endRight, tastiera.transform.position.y, tastiera.transform.position.z);
							}else {
								startPosition = new Vector3(tastiera.transform.position.x - (differencePosizionePrecedente.x - posizioneAttuale.x), tastiera.transform.position.y, tastiera.transform.position.z);
								targetPosition = new Vector3(tastiera.transform.position.x - (differencePosizionePrecedente.x - posizioneAttuale.x), tastiera.transform.position.y, tastiera.transform.position.z);
								tastiera.transform.position = new Vector3(tastiera.transform.position.x - (differencePosizionePrecedente.x - posizioneAttuale.x), tastiera.transform.position.y, tastiera.transform.position.z);
							}
						}else if (conteggioDrag > 10) {
							tk2dSprite nota = GameObject.Find(notaSelect).GetComponent<tk2dSprite>();
							nota.color = notaColor;
							nota.Build();
						}
						differencePosizionePrecedente = new Vector3(posizioneAttuale.x, posizioneAttuale.y, 0);
					}
				}
			}			
			// While an arrow is held every frame retargets 1 unit from the current position and
			// restarts the Lerp, so the keyboard keeps moving until release or a limit.
			if (clickEffettuato == 1) {
				posizioneMovimento = 0.0F;
				startPosition = tastiera.transform.position;
				if (tastiera.transform.position.x + 1.0f > endLeft) {
					targetPosition = new Vector3(endLeft, tastiera.transform.position.y, tastiera.transform.position.z);
					print ("new target = " + targetPosition);
				}else{
    				targetPosition = new Vector3(tastiera.transform.position.x + 1.0f, tastiera.transform.position.y, tastiera.transform.position.z);
				}
				enterinpress++;
			}else if(clickEffettuato == 2) {
				posizioneMovimento = 0.0F;
				startPosition = tastiera.transform.position;
				if (tastiera.transform.position.x - 1.0f < endRight) {
					targetPosition = new Vector3(endRight, tastiera.transform.position.y, tastiera.transform.position.z);
				}else{
   					targetPosition = new Vector3(tastiera.transform.position.x - 1.0f, tastiera.transform.position.y, tastiera.transform.position.z);		
				}
				enterinpress++;
			}
		}
		// Vector3.Lerp clamps the fraction to 1, so the move ends exactly on the target and this
		// step stops once x matches.
		if (targetPosition.x != tastiera.transform.position.x) {
			posizioneMovimento += Time.deltaTime * 2;
			tastiera.transform.position = Vector3.Lerp(startPosition, targetPosition, posizioneMovimento);        
		}
	}
	
	/// <summary>
	/// After 1 second restores the key's colour unless the key is blocked. The id is the name
	/// without "nota": below 20 is blocked by overlay 1 and above 31 by overlay 2 while that
	/// overlay's z is above -10.
	/// </summary>
	IEnumerator cambiaColoreNomeTime(string notaNome, Color notaColorTmp) {
		yield return new WaitForSeconds(1f);
		if (GameObject.Find("DisablePulsanti1").transform.position.z > -10.0f && int.Parse(notaNome.Replace("nota", string.Empty)) < 20) {
				Debug.Log("suono bloccato");
		}else if (GameObject.Find("DisablePulsanti2").transform.position.z > -10.0f && int.Parse(notaNome.Replace("nota", string.Empty)) > 31) {
				Debug.Log("suono bloccato 2");
		}else{		
			tk2dSprite nota = GameObject.Find(notaNome).GetComponent<tk2dSprite>();
			nota.color = notaColorTmp;
			nota.Build();
		}
	}
	
	private void suonaNota(Vector3 mousePosition) {
		// Blocked keys return here without sound, highlight or count, and without setting
		// conteggioDrag to 20.
		if (GameObject.Find("DisablePulsanti1").transform.position.z > -10.0f && int.Parse(notaSelect.Replace("nota", string.Empty)) < 20) {
				Debug.Log("suono bloccato");
				return;
		}
		if (GameObject.Find("DisablePulsanti2").transform.position.z > -10.0f && int.Parse(notaSelect.Replace("nota", string.Empty)) > 31) {
				Debug.Log("suono bloccato 2");
				return;
		}
		tk2dSprite nota = GameObject.Find(notaSelect).GetComponent<tk2dSprite>();
		Debug.Log(nota.color);
		// The key's colour is kept for restoring; keys whose red component is 0 get the darker
		// grey highlight, all others the lighter one.
		notaColor = nota.color;
		if (notaColor.r == 0.0f) {
			nota.color = new Color(159.0f/255.0f, 159.0f/255.0f, 159.0f/255.0f, 1.0f);
		}else {
			nota.color = new Color(232.0f/255.0f, 232.0f/255.0f, 232.0f/255.0f, 1.0f);
		}
		nota.Build();
		GameObject.Find(notaSelect).GetComponent<AudioSource>().Play();
		Vector3 mousePos = Camera.main.ScreenToWorldPoint(new Vector3(mousePosition.x, mousePosition.y, 0));
		// Scoring only happens once a round has been selected.
		if (risultati != null) {			
			GameObject clickPallino = null;
			Debug.Log("conteggio elementi = " + selectorArr.Count);
			for (int i=0;i< selectorArr.Count;i++) {
				// A hit creates a green dot at the click point and removes that id, so pressing
				// the same note again in the round counts as a miss with a red dot.
				if (notaSelect == "nota" + selectorArr[i]) {
					clickPallino = Instantiate(verde, new Vector3(mousePos.x,mousePos.y,-1.12f), Quaternion.identity) as GameObject;
					selectorArr.RemoveAt(i);
					break;
				}
			}
			if (clickPallino == null) {
				clickPallino = Instantiate(rosso, new Vector3(mousePos.x,mousePos.y,-1.12f), Quaternion.identity) as GameObject;
			}
			// Dots go under "Tastiera" so they scroll with it, and carry the "zonaclick" tag that
			// playSuoni uses to clear them.
			clickPallino.transform.parent = GameObject.Find("Tastiera").transform;			                            
			clickPallino.tag = "zonaclick";
			conteggioTentativi = conteggioTentativi+1;
			// After maxConteggioTentativi presses the popup shows: "Great!" when no ids remain,
			// otherwise hits as max minus remaining, e.g. max 4 with 1 left gives "3 out of 4
			// notes". The press count then restarts.
			if (conteggioTentativi >= maxConteggioTentativi) {
				Transform popup = GameObject.Find("popup").transform;
				if (selectorArr.Count == 0) {
					tk2dTextMesh title = GameObject.Find("titlePopup").GetComponent<tk2dTextMesh>();
					title.text = "Great!";
					title.Commit();		
					
					tk2dTextMesh messaggio = GameObject.Find("messaggioPopup").GetComponent<tk2dTextMesh>();
					messaggio.text = "Your ears are\ngetting better.";
					messaggio.Commit();		
					
					tk2dTextMesh risultato = GameObject.Find("risultatoPopup").GetComponent<tk2dTextMesh>();
					risultato.text = string.Empty;
					risultato.Commit();		
					
					
					tk2dTextMesh risultato2 = GameObject.Find("risultatoPopup2").GetComponent<tk2dTextMesh>();
					risultato2.text = "You got " + maxConteggioTentativi + " of " + maxConteggioTentativi + " notes";
					risultato2.Commit();		
				}else{
					tk2dTextMesh title = GameObject.Find("titlePopup").GetComponent<tk2dTextMesh>();
					title.text = "Ooops!";
					title.Commit();		
					tk2dTextMesh messaggio = GameObject.Find("messaggioPopup").GetComponent<tk2dTextMesh>();
					messaggio.text = "Try again.";
					messaggio.Commit();		
					tk2dTextMesh risultato = GameObject.Find("risultatoPopup").GetComponent<tk2dTextMesh>();
					risultato.text = "You got right";
					risultato.Commit();		
					
					tk2dTextMesh risultato2 = GameObject.Find("risultatoPopup2").GetComponent<tk2dTextMesh>();
					risultato2.text = (maxConteggioTentativi-selectorArr.Count) + " out of " + maxConteggioTentativi + " notes";
					risultato2.Commit();					
				}
				popup.position = new Vector3(popup.position.x, popup.position.y, -2.0f);
				conteggioTentativi = 0;
			}
		}
		// Marks the note as played so the hold logic in Update does not sound it again.
		conteggioDrag = 20;
	}
	
	IEnumerator removePallino(GameObject clickPallino) {
        yield return new WaitForSeconds(3f);        
		Destroy(clickPallino);
    }
	
	private void recuperaSuoni() {
		tk2dTextMesh textClas = GameObject.Find("notegroup").GetComponent<tk2dTextMesh>();
		// The count comes from the "notegroup" label, e.g. "Note Group (3)" gives 3.
		int tmpValue = int.Parse(textClas.text.Replace("Note Group (", string.Empty).Replace(")", string.Empty));
		tk2dSprite chordClass = GameObject.Find("Slider4Chors").GetComponent<tk2dSprite>();
		string plusFilter = string.Empty;
		tk2dSprite allNoteClass = GameObject.Find("SliderAllPlay").GetComponent<tk2dSprite>();
		// Chord mode: a random chord row with that count supplies comma-separated offsets in
		// add_notes. The root is a random id up to 24 in all-notes mode, recorded in the history,
		// and id 20 otherwise.
		if (chordClass.spriteId == chordClass.GetSpriteIdByName("on")) {			
			risultati = sqlDB.ExecuteQuery("SELECT * from chords WHERE notes='" + tmpValue + "' ORDER BY RANDOM() LIMIT 1");
			string tmpNota = (string)risultati.Rows[0]["add_notes"];
			string[] arrayNota = tmpNota.Split(new []{','});			
			DataTable notaBase;
			
			if (allNoteClass.spriteId == allNoteClass.GetSpriteIdByName("on")) {
				notaBase = sqlDB.ExecuteQuery("SELECT * from note WHERE id <= 24  ORDER BY RANDOM() LIMIT 1");
				conteggioNoteSelect++;
				if (filtroNoteSelect == string.Empty) {
					filtroNoteSelect = "'" + notaBase.Rows[0]["id"] + "'";	
				}else {
					filtroNoteSelect = filtroNoteSelect + ",'" + notaBase.Rows[0]["id"] + "'";	
				}
			}else{
				notaBase = sqlDB.ExecuteQuery("SELECT * from note WHERE id='20' ORDER BY RANDOM() LIMIT 1");
			}
			string tmpSql = "'" + notaBase.Rows[0]["id"] + "'";
			for (int i=0; i<arrayNota.Length;i++) {	
				// Each offset becomes root + offset - 1; e.g. root 5 with "5,8" gives ids 5, 9 and
				// 12.
				tmpSql = tmpSql + ",'" + ((int.Parse((string)notaBase.Rows[0]["id"]) + (int.Parse(arrayNota[i]) - 1))) + "'";
			}						
			Debug.Log("query = SELECT * from note WHERE id in (" + tmpSql + ")");			
			risultati = sqlDB.ExecuteQuery("SELECT * from note WHERE id in (" + tmpSql + ")");
		}else {						
			tk2dSprite chromaticClass = GameObject.Find("Slider3").GetComponent<tk2dSprite>();
			// Without chromatic, rows with accident 'b' are left out, and the history is cleared
			// after more than 15 picks.
			if (chromaticClass.spriteId != chromaticClass.GetSpriteIdByName("on")) {
				plusFilter = " where accident <> 'b' ";
			}
			if (chromaticClass.spriteId != chromaticClass.GetSpriteIdByName("on") && conteggioNoteSelect > 15) {
				conteggioNoteSelect = 0;
				filtroNoteSelect = "''";
			}
			// In all-notes mode earlier picks are excluded and any octave may come up; otherwise
			// only octave 4 is used. The condition joins with WHERE or AND depending on whether a
			// filter already exists.
			if (allNoteClass.spriteId == allNoteClass.GetSpriteIdByName("on")) {
				if (plusFilter != string.Empty) {
					plusFilter = plusFilter + " AND id not in (" + filtroNoteSelect + ")";
				}else {
					plusFilter = " where id not in (" + filtroNoteSelect + ")";
				}
			}
			if (allNoteClass.spriteId == allNoteClass.GetSpriteIdByName("on")) {				
				Debug.Log("query SELECT * from note " + plusFilter + " ORDER BY RANDOM() LIMIT " + tmpValue);
				risultati = sqlDB.ExecuteQuery("SELECT * from note " + plusFilter + " ORDER BY RANDOM() LIMIT " + tmpValue);
			}else if (plusFilter == string.Empty) {
				Debug.Log("query = SELECT * from note " + plusFilter + " WHERE octave = 4 ORDER BY RANDOM() LIMIT " + tmpValue);
				risultati = sqlDB.ExecuteQuery("SELECT * from note " + plusFilter + " WHERE octave = 4 ORDER BY RANDOM() LIMIT " + tmpValue);
			}else {
				Debug.Log("query = SELECT * from note " + plusFilter + " AND octave = 4 ORDER BY RANDOM() LIMIT " + tmpValue);
				risultati = sqlDB.ExecuteQuery("SELECT * from note " + plusFilter + " AND octave = 4 ORDER BY RANDOM() LIMIT " + tmpValue);
			}
			
			// Only the first chosen note's id joins the history.
			if (allNoteClass.spriteId == allNoteClass.GetSpriteIdByName("on")) {
				conteggioNoteSelect++;
				if (filtroNoteSelect == string.Empty) {
					filtroNoteSelect = "'" + risultati.Rows[0]["id"] + "'";	
				}else {
					filtroNoteSelect = filtroNoteSelect + ",'" + risultati.Rows[0]["id"] + "'";	
				}
			}
		}
		// After 25 recorded picks the history starts over, so excluded notes become available
		// again.
		if (conteggioNoteSelect >= 25) {
			conteggioNoteSelect = 0;
			filtroNoteSelect = "''";
		}
	}
	
	private void playSuoni() {
		// Counts this request so playSuoniIE can drop all but the most recent.
		contClickPlay++;
		GameObject[] pallini =GameObject.FindGameObjectsWithTag("zonaclick");
		// Clears the previous round's green and red dots.
		foreach (GameObject removePallino in pallini){
			Destroy(removePallino);
		}
		int tempoDiAttesa = 0;
		tk2dSprite playItTmp = GameObject.Find("Slider1Play").GetComponent<tk2dSprite>();
		// With Slider1Play on, button3's clip restarts first and the notes wait 3.5 seconds after
		// it.
		if (playItTmp.spriteId == playItTmp.GetSpriteIdByName("on")) {
			GameObject.Find("button3").GetComponent<AudioSource>().Stop();
			GameObject.Find("button3").GetComponent<AudioSource>().Play();
			tempoDiAttesa = 2;
		}
		StartCoroutine(playSuoniIE(tempoDiAttesa));
	}
	
	IEnumerator playSuoniIE(int tempoDiAttesa) {
		if (tempoDiAttesa >= 2) {			
			yield return new WaitForSeconds(3.5f);			
		}
		// The zero wait defers the rest to a later frame even without the 3.5-second delay.
		yield return new WaitForSeconds(0.0f);
		contClickPlay--;
		// Another request is still waiting, so this one stops and the later one plays.
		if ( contClickPlay > 0) {
			yield break;
		}
		// A new round starts: selectorArr is rebuilt from risultati and the previous sources are
		// stopped. The catch covers the first playback, when audioTmp is still null.
		selectorArr = new ArrayList();
		try {						
			foreach (AudioSource audio in audioTmp) {
				audio.Stop();
			}
		}catch(Exception e) {
			Debug.Log("error " + e);
		}
		audioTmp = new AudioSource[risultati.Rows.Count];
		if (risultati != null) {	
			for (int i=0;i< risultati.Rows.Count;i++) {
				audioTmp[i] = GameObject.Find("nota" + risultati.Rows[i]["id"]).GetComponent<AudioSource>();
				selectorArr.Add(int.Parse((string)risultati.Rows[i]["id"]));	
			}
		}
		// All notes start in the same frame, so they sound together.
		foreach (AudioSource audio in audioTmp) {
			audio.Play();
		}
	}
	
	/// <summary>
	/// Scrollbar callback. Single-note mode: count = round(v * 7) + 1, e.g. 0.6 gives 4.2, rounded
	/// to 4, then 5. Chord mode: round(v + 3), so 0.6 gives 4 and 0.3 gives 3. The count goes to
	/// the label, maxConteggioTentativi and numero.
	/// </summary>
	public void changeValueSlider(tk2dUIScrollbar scrolledItem) {
		if (changeValueSliderEnable == 1) {
			if (moltiplicatoreSlider != 3) {
				Debug.Log("changeValueSlider = " + (scrolledItem.Value * moltiplicatoreSlider + 1));
				tk2dTextMesh textClas = GameObject.Find("notegroup").GetComponent<tk2dTextMesh>();
				textClas.text = "Note Group (" + (Mathf.RoundToInt(scrolledItem.Value * 7 ) + 1) + ")";
				textClas.Commit();
				maxConteggioTentativi = Mathf.RoundToInt(scrolledItem.Value * moltiplicatoreSlider) + 1;
				sqlDB.ExecuteNonQuery("UPDATE configurazione SET numero = " + (Mathf.RoundToInt(scrolledItem.Value * 7 ) + 1) + " where id=1");
			}else {
				Debug.Log("changeValueSlider = " + Mathf.RoundToInt(scrolledItem.Value + moltiplicatoreSlider));
				tk2dTextMesh textClas = GameObject.Find("notegroup").GetComponent<tk2dTextMesh>();
				textClas.text = "Note Group (" + Mathf.RoundToInt(scrolledItem.Value + moltiplicatoreSlider) + ")";
				textClas.Commit();
				maxConteggioTentativi = Mathf.RoundToInt(scrolledItem.Value + moltiplicatoreSlider);
				sqlDB.ExecuteNonQuery("UPDATE configurazione SET numero = " + Mathf.RoundToInt(scrolledItem.Value + moltiplicatoreSlider) + " where id=1");
			}
		}
	}
}
