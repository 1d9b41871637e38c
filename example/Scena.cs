// The start: it does Unity's part for funzioni.cs and no more. It makes the scene's named objects in code, calls
// Start once and then Update 30 times a second, resuming the coroutines that are due, and turns the commands typed
// on standard input, one a line, into pointer input:
//   tap NAME | hold NAME FRAMES | drag NAME PIXELS | slide VALUE | wait SECONDS
// After each command it prints one status line: the keyboard's x, the toggles that show "on", the popups shown.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class Scena {
	public static GameObject mainCamera;
	/// <summary>
	/// Names of the objects built as two-sprite toggles ("off", "on"); stato lists the ones that
	/// show "on", in this order.
	/// </summary>
	private static string[] toggles = { "Slider1Play", "Slider2", "Slider3", "SliderAllPlay", "Slider4Chors" };

	/// <summary>
	/// Builds the scene once, then answers each line of standard input with one printed line until
	/// input ends.
	/// </summary>
	public static void Main() {
		carica();
		string riga;
		while ((riga = Console.ReadLine()) != null) {
			Console.WriteLine(esegui(riga));
		}
	}

	/// <summary>
	/// Clears the scene and the pending coroutines, so a second call starts from nothing. It fixes
	/// a 1024x768 screen, 30 frames a second and time 0, and sends Start only after every object
	/// exists.
	/// </summary>
	public static void carica() {
		GameObject.scene.Clear();
		MonoBehaviour.coroutines.Clear();
		Screen.width = 1024;
		Screen.height = 768;
		Time.deltaTime = 1.0f / 30;
		Time.time = 0;
		// Placed at z -10 and tagged MainCamera so that Camera.main finds it. Size 5 makes one
		// world unit 768 / 10 = 76.8 pixels.
		mainCamera = oggetto("Main Camera", 0, -10);
		mainCamera.tag = "MainCamera";
		mainCamera.AddComponent<Camera>().orthographicSize = 5;
		funzioni script = mainCamera.AddComponent<funzioni>();
		script.tastiera = oggetto("Tastiera", 0, 0);
		script.verde = oggetto("verde", 0, 0);
		script.rosso = oggetto("rosso", 0, 0);
		script.puntoLeft = oggetto("puntoLeft", -10, 0);
		script.puntoRight = oggetto("puntoRight", 10, 0);
		// The cast to string means each id and accident must come back from the query as a string,
		// or the cast throws.
		foreach (Dictionary<string, object> riga in new SqliteDatabase("ear.sqlite").ExecuteQuery("SELECT id, accident from note").Rows) {
			// x = (id - 22) * 0.45. For example, id 22 sits at x 0 and id 24 at x 0.9.
			GameObject nota = oggetto("nota" + riga["id"], (int.Parse((string)riga["id"]) - 22) * 0.45f, 0);
			// Notes marked "b" get a black sprite; any other accident gets white.
			float colore = (string)riga["accident"] == "b" ? 0.0f : 1.0f;
			nota.AddComponent<tk2dSprite>().color = new Color(colore, colore, colore, 1.0f);
			nota.AddComponent<AudioSource>();
			nota.AddComponent<Collider>();
		}
		foreach (string nome in toggles) {
			GameObject toggle = oggetto(nome, 0, 0);
			toggle.AddComponent<tk2dSprite>().spriteNames.AddRange(new []{ "off", "on" });
			toggle.AddComponent<Collider>();
		}
		foreach (string nome in new []{ "back", "next", "button1", "button2", "button3", "HelpButton", "popupBottone1", "popupBottone2", "closePopup", "SliderNumero" }) {
			oggetto(nome, 0, 0).AddComponent<Collider>();
		}
		GameObject.Find("button3").AddComponent<AudioSource>();
		GameObject.Find("SliderNumero").AddComponent<tk2dUIScrollbar>().OnScroll += script.changeValueSlider;
		// Pairs of object name and starting text, so the loop below steps by two.
		string[] testi = { "notegroup", "Note Group (1)", "1Label", "1", "8Label", "8", "titlePopup", "", "messaggioPopup", "", "risultatoPopup", "", "risultatoPopup2", "" };
		for (int i = 0; i < testi.Length; i += 2) {
			oggetto(testi[i], 0, 0).AddComponent<tk2dTextMesh>().text = testi[i + 1];
		}
		// Started at z -10, which mostrato reports as hidden because only z > -10 counts as shown.
		oggetto("popup", 0, -10);
		oggetto("popupHelp", 0, -10);
		oggetto("DisablePulsanti1", 0, -20);
		oggetto("DisablePulsanti2", 0, -20);
		mainCamera.SendMessage("Start");
	}

	private static GameObject oggetto(string nome, float x, float z) {
		GameObject nuovo = new GameObject(nome);
		nuovo.transform.position = new Vector3(x, 0, z);
		return nuovo;
	}

	public static void frame() {
		Time.time += Time.deltaTime;
		mainCamera.SendMessage("Update");
		MonoBehaviour.RunCoroutines();
	}

	public static void frames(int quanti) {
		for (int i = 0; i < quanti; i++) {
			frame();
		}
	}

	// Pointer down on the object for one frame, then held until rilascia.
	public static void premi(GameObject toccato) {
		// Puts the object's collider under the pointer and the pointer at its screen point. For
		// example, x 0.9 maps to 0.9 * 76.8 + 512 = 581.12. buttonDown lasts exactly one frame,
		// then the button stays held.
		Physics.underPointer = toccato.GetComponent<Collider>();
		Input.mousePosition = Camera.main.WorldToScreenPoint(toccato.transform.position);
		Input.buttonDown = true;
		frame();
		Input.buttonDown = false;
		Input.button = true;
	}

	/// <summary>
	/// buttonUp is true for exactly one frame.
	/// </summary>
	public static void rilascia() {
		Input.button = false;
		Input.buttonUp = true;
		frame();
		Input.buttonUp = false;
	}

	/// <summary>
	/// Unknown or malformed commands return at once without running a frame. Valid ones run 15 more
	/// frames afterwards so coroutines can advance before the status is read.
	/// </summary>
	public static string esegui(string riga) {
		string[] parole = riga.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		string comando = parole.Length > 0 ? parole[0] : string.Empty;
		float numero = 0;
		// The number is always taken from the last word, parsed with the invariant culture, so
		// "0.5" works in every locale.
		bool conNumero = parole.Length > 1 && float.TryParse(parole[parole.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out numero);
		if (comando == "slide" && parole.Length == 2 && conNumero) {
			premi(GameObject.Find("SliderNumero"));
			GameObject.Find("SliderNumero").GetComponent<tk2dUIScrollbar>().Value = numero;
			rilascia();
		}else if (comando == "wait" && parole.Length == 2 && conNumero) {
			// Seconds times 30, rounded: wait 0.5 runs 15 frames, and a negative value runs none.
			frames((int)Math.Round(numero * 30));
		}else if (comando == "tap" && parole.Length == 2 || (comando == "hold" || comando == "drag") && parole.Length == 3 && conNumero) {
			GameObject toccato = GameObject.Find(parole[1]);
			if (toccato == null) {
				return "not in the scene: " + parole[1];
			}
			premi(toccato);
			// hold runs frames while i < numero, so hold X 2.5 runs 3 frames. drag runs 10 frames,
			// and tap runs none, giving just a down frame then an up frame.
			for (int i = 0; i < (comando == "hold" ? numero : comando == "drag" ? 10 : 0); i++) {
				if (comando == "drag") {
					// drag X 50 moves the pointer 5 pixels on each of the 10 frames, 50 in all.
					Input.mousePosition.x += numero / 10;
				}
				frame();
			}
			rilascia();
		}else{
			return "not a command: " + riga;
		}
		frames(15);
		return stato();
	}

	public static string stato() {
		string accesi = string.Empty;
		foreach (string nome in toggles) {
			tk2dSprite toggle = GameObject.Find(nome).GetComponent<tk2dSprite>();
			if (toggle.spriteId == toggle.GetSpriteIdByName("on")) {
				accesi += " " + nome;
			}
		}
		// Each toggle that is on adds a leading space, so with none on the text reads "on:" with
		// nothing after it.
		return string.Format(CultureInfo.InvariantCulture, "Tastiera x={0:F2} | on:{1} | popup {2} | popupHelp {3}", GameObject.Find("Tastiera").transform.position.x, accesi, mostrato("popup"), mostrato("popupHelp"));
	}

	private static string mostrato(string nome) {
		return GameObject.Find(nome).transform.position.z > -10.0f ? "shown" : "hidden";
	}
}
