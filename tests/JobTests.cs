// One short test a job of ../shared/DESIGN.md, then the rules they rest on: each loads the example's own scene
// with a fresh persistent-data folder and drives it with the example's own input steps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests {
	private static readonly int[] biancheOttava4 = { 20, 22, 24, 25, 27, 29, 31 };
	/// <summary>
	/// Holds the console output captured since the last avvia call; every test shares it, together
	/// with Scena and Application.persistentDataPath, which is why the assembly attribute above
	/// turns off parallel test runs.
	/// </summary>
	private StringWriter uscita;

	// The statements, settings first, go to the fresh working copy before the scene starts.
	private void avvia(params string[] sql) {
		// A new empty folder makes the first SqliteDatabase below copy the shipped database again,
		// so no test sees another's writes. The path has to be set before the statements run, and
		// they run before Scena.carica so the scene loads the changed settings.
		Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
		foreach (string comando in sql) {
			// Each statement opens its own connection on the working copy; only the first one
			// copies the file.
			new SqliteDatabase("ear.sqlite").ExecuteNonQuery(comando);
		}
		uscita = new StringWriter();
		Console.SetOut(uscita);
		Scena.carica();
	}

	// What the commands print, the status line of the last one at the end.
	private string esegui(params string[] comandi) {
		// Drops whatever the scene load or earlier calls printed, so only this call's output is
		// returned.
		uscita.GetStringBuilder().Clear();
		string stato = string.Empty;
		foreach (string comando in comandi) {
			// Only the last command's status line is kept; with no commands it stays empty.
			stato = Scena.esegui(comando);
		}
		// The status line follows the printed text, which is why the help test can check it with
		// EndsWith.
		return uscita + stato;
	}

	private static List<int> suonate(string stampato) {
		// Multiline lets ^ and $ match each line, so only lines that are exactly "play notaN"
		// count, in order and with repeats; "play button3" is left out.
		return Regex.Matches(stampato, @"^play nota(\d+)$", RegexOptions.Multiline).Select(m => int.Parse(m.Groups[1].Value)).ToList();
	}

	private static int salvato(string colonna) {
		// Opens a fresh connection and reads row id=1. The cast works because ExecuteQuery turns
		// SQLite's long values into int.
		return (int)new SqliteDatabase("ear.sqlite").ExecuteQuery("SELECT " + colonna + " from configurazione where id=1").Rows[0][colonna];
	}

	private static string sprite(string nome) {
		tk2dSprite toggle = GameObject.Find(nome).GetComponent<tk2dSprite>();
		// The name of the sprite the toggle currently shows, such as "on" or "off".
		return toggle.spriteNames[toggle.spriteId];
	}

	private static string testo(string nome) {
		return GameObject.Find(nome).GetComponent<tk2dTextMesh>().text;
	}

	private static Vector3 posizione(string nome) {
		return GameObject.Find(nome).transform.position;
	}

	private static string[] pallini() {
		// Answer dots carry the zonaclick tag, so these names give one entry for each answer.
		return GameObject.FindGameObjectsWithTag("zonaclick").Select(o => o.name).ToArray();
	}

	[Fact]
	public void StartRestoresTheSavedSettingsAndPicksTheFirstNotes() {
		avvia("UPDATE configurazione SET playit = 1, allnote = 1, chords = 1, numero = 4");
		Assert.Equal(new []{ "on", "off", "on", "on", "on" }, new []{ "Slider1Play", "Slider2", "Slider3", "SliderAllPlay", "Slider4Chors" }.Select(sprite));
		Assert.Equal(new []{ "Note Group (4)", "3", "4" }, new []{ "notegroup", "1Label", "8Label" }.Select(testo));
		// In chord mode the note group ranges over 3 to 4, so 4 puts the slider at the top, 1.0.
		Assert.Equal(1.0f, GameObject.Find("SliderNumero").GetComponent<tk2dUIScrollbar>().Value);
		Assert.Equal(-20.0f, posizione("DisablePulsanti1").z);
		Assert.Equal(-6.41f, posizione("back").x, 0.01f);
		Assert.Equal(6.41f, posizione("next").x, 0.01f);
		funzioni script = Scena.mainCamera.GetComponent<funzioni>();
		Assert.Equal(3.33f, script.endLeft, 0.01f);
		Assert.Equal(-3.33f, script.endRight, 0.01f);
		// Replaying with four notes in the group yields four distinct notes once four seconds have
		// passed.
		Assert.Equal(4, suonate(esegui("tap button1", "wait 4")).Distinct().Count());
		avvia("UPDATE configurazione SET numero = 4");
		// Without chords the range is 1 to 8, so 4 maps to (4 - 1) / 7.
		Assert.Equal(3.0f / 7.0f, GameObject.Find("SliderNumero").GetComponent<tk2dUIScrollbar>().Value, 0.001f);
	}

	[Fact]
	public void TogglesFlipTheirSpriteAndSaveTheirColumn() {
		avvia();
		string[,] colonne = { { "Slider1Play", "playit" }, { "Slider2", "held" }, { "Slider3", "chromatic" }, { "SliderAllPlay", "allnote" } };
		for (int i = 0; i < colonne.GetLength(0); i++) {
			esegui("tap " + colonne[i, 0]);
			Assert.Equal(("on", 1), (sprite(colonne[i, 0]), salvato(colonne[i, 1])));
			esegui("tap " + colonne[i, 0]);
			Assert.Equal(("off", 0), (sprite(colonne[i, 0]), salvato(colonne[i, 1])));
		}
	}

	[Fact]
	public void TheSliderSetsTheNoteGroupOneToEightOrThreeToFourInChordMode() {
		avvia();
		esegui("slide 1");
		// Sliding to 1 selects 8; turning chords on then pulls the group down to 3, and sliding to
		// the top gives 4.
		Assert.Equal(("Note Group (8)", 8), (testo("notegroup"), salvato("numero")));
		esegui("tap Slider4Chors");
		Assert.Equal(("Note Group (3)", 3), (testo("notegroup"), salvato("numero")));
		esegui("slide 1");
		Assert.Equal(("Note Group (4)", 4), (testo("notegroup"), salvato("numero")));
	}

	[Fact]
	public void TheKeyboardScrollsByTapHoldAndDrag() {
		avvia();
		esegui("tap next");
		// One tap moves the keyboard by -1. Holding for 30 frames carries it to about -2.85, and
		// dragging 100 pixels brings it back to about -1.7 without playing a key.
		Assert.Equal(-1.0f, posizione("Tastiera").x, 0.001f);
		esegui("hold next 30");
		Assert.InRange(posizione("Tastiera").x, -3.0f, -2.7f);
		string stampato = esegui("drag nota20 100");
		Assert.InRange(posizione("Tastiera").x, -1.75f, -1.65f);
		Assert.Empty(suonate(stampato));
	}

	[Fact]
	public void AKeyPlaysAndTurnsGreyForOneSecond() {
		avvia();
		Assert.Equal(new []{ 22 }, suonate(esegui("tap nota22")));
		// A tapped key's red channel drops to 232/255 and returns to 1 after a second; a held key
		// shows 0 instead.
		Assert.Equal(232.0f / 255.0f, GameObject.Find("nota22").GetComponent<tk2dSprite>().color.r);
		esegui("wait 1");
		Assert.Equal(1.0f, GameObject.Find("nota22").GetComponent<tk2dSprite>().color.r);
		Assert.Equal(new []{ 21 }, suonate(esegui("hold nota21 20")));
		Assert.Equal(0.0f, GameObject.Find("nota21").GetComponent<tk2dSprite>().color.r);
		// Pressing, moving the pointer 100 pixels while held, then releasing leaves the key at
		// full color.
		Scena.premi(GameObject.Find("nota24"));
		Scena.frames(20);
		Input.mousePosition.x += 100;
		Scena.frame();
		Scena.rilascia();
		Assert.Equal(1.0f, GameObject.Find("nota24").GetComponent<tk2dSprite>().color.r);
	}

	[Fact]
	public void ANewExercisePlaysItsWhiteOctaveFourNotesAfterTheReference() {
		avvia("UPDATE configurazione SET numero = 3, playit = 1");
		// The reference sound plays at once and the exercise notes only during the next 3.5
		// seconds.
		string stampato = esegui("tap button2");
		Assert.Contains("play button3", stampato);
		Assert.Empty(suonate(stampato));
		List<int> note = suonate(esegui("wait 3.5"));
		Assert.Equal(3, note.Distinct().Count());
		Assert.All(note, n => Assert.Contains(n, biancheOttava4));
	}

	[Fact]
	public void ReplayPlaysTheSameNotes() {
		avvia("UPDATE configurazione SET numero = 3");
		List<int> note = suonate(esegui("tap button2"));
		Assert.Equal(note, suonate(esegui("tap button1")));
		Assert.Equal(note, suonate(esegui("tap popupBottone1")));
	}

	[Fact]
	public void EachAnswerGetsADotAndThePopupGivesTheScore() {
		avvia("UPDATE configurazione SET numero = 2");
		List<int> note = suonate(esegui("tap button2"));
		// The first right answer leaves the popup hidden; a white octave-four note outside the
		// exercise ends the two-note round with one green and one red dot.
		Assert.Contains("popup hidden", esegui("tap nota" + note[0]));
		Assert.Contains("popup shown", esegui("tap nota" + biancheOttava4.Except(note).First()));
		Assert.Equal(new []{ "verde", "rosso" }, pallini());
		Assert.Equal(new []{ "Ooops!", "Try again.", "You got right", "1 out of 2 notes" }, new []{ "titlePopup", "messaggioPopup", "risultatoPopup", "risultatoPopup2" }.Select(testo));
		// A new exercise clears the dots; two right answers give the full-score text and an empty
		// first result line.
		note = suonate(esegui("tap popupBottone2"));
		Assert.Empty(pallini());
		Assert.Contains("popup hidden", esegui("tap nota" + note[0]));
		Assert.Contains("popup shown", esegui("tap nota" + note[1]));
		Assert.Equal(new []{ "Great!", "Your ears are\ngetting better.", "", "You got 2 of 2 notes" }, new []{ "titlePopup", "messaggioPopup", "risultatoPopup", "risultatoPopup2" }.Select(testo));
	}

	[Fact]
	public void TheReferenceButtonPlaysItsSound() {
		avvia();
		Assert.Contains("play button3", esegui("tap button3"));
	}

	[Fact]
	public void HelpShowsItsPopupAndCloseHidesBoth() {
		avvia();
		Assert.EndsWith("popup hidden | popupHelp shown", esegui("tap HelpButton"));
		esegui("tap nota20");
		Assert.EndsWith("popup hidden | popupHelp hidden", esegui("tap closePopup"));
	}

	[Fact]
	public void ChromaticStaysOnWhileChordsAreOn() {
		avvia();
		// Turning chords on turns chromatic on as well, and Slider3 cannot turn it off while
		// chords stay on; the labels switch from 1 and 8 to 3 and 4.
		esegui("tap Slider4Chors", "tap Slider3");
		Assert.Equal(("on", "on", 1), (sprite("Slider3"), sprite("Slider4Chors"), salvato("chords")));
		Assert.Equal(new []{ "Note Group (3)", "3", "4" }, new []{ "notegroup", "1Label", "8Label" }.Select(testo));
		esegui("tap Slider4Chors", "tap Slider3");
		Assert.Equal(("off", "off", 0), (sprite("Slider3"), sprite("Slider4Chors"), salvato("chords")));
		Assert.Equal(new []{ "Note Group (3)", "1", "8" }, new []{ "notegroup", "1Label", "8Label" }.Select(testo));
	}

	[Fact]
	public void TheScrollStopsAtEachEnd() {
		avvia();
		// Back moves toward endLeft (3.33) and next toward endRight (-3.33); holding, an extra tap
		// or a 2000-pixel drag stops at the same end.
		foreach (string comando in new []{ "hold next 100", "tap next", "hold back 200", "tap back", "drag nota20 -2000" }) {
			esegui(comando);
			Assert.Equal(comando.Contains("back") ? 3.33f : -3.33f, posizione("Tastiera").x, 0.01f);
		}
	}

	[Fact]
	public void KeysOutsideOctaveFourAreLockedUntilAllNotesIsOn() {
		avvia();
		// The locking layer sits at z -2.5 with all-notes off and at -20 with it on.
		Assert.Equal(-2.5f, posizione("DisablePulsanti1").z);
		// Keys 19, 32 and 5 lie outside 20 to 31, so they print a blocked message, and the held
		// nota5 does not turn grey; only 20 and 31 play.
		string stampato = esegui("tap nota19", "tap nota32", "hold nota5 20", "tap nota20", "tap nota31");
		Assert.Equal(1.0f, GameObject.Find("nota5").GetComponent<tk2dSprite>().color.r);
		Assert.Contains("suono bloccato\n", stampato);
		Assert.Contains("suono bloccato 2\n", stampato);
		Assert.Equal(new []{ 20, 31 }, suonate(stampato));
		esegui("tap SliderAllPlay");
		Assert.Equal(new []{ 19 }, suonate(esegui("tap nota19")));
	}

	[Fact]
	public void NoBlackKeyIsDrawnWhenChromaticIsOff() {
		avvia("UPDATE configurazione SET allnote = 1, numero = 8");
		// Four exercises of eight notes give 32, and with all-notes on at least one falls outside
		// octave four.
		List<int> note = suonate(esegui("tap button2", "tap button2", "tap button2", "tap button2"));
		Assert.Equal(32, note.Count);
		Assert.All(note, n => Assert.Equal(1.0f, GameObject.Find("nota" + n).GetComponent<tk2dSprite>().color.r));
		Assert.Contains(note, n => n < 20 || n > 31);
	}

	[Fact]
	public void AChordIsItsRootPlusItsPositionsLessOne() {
		// Only the chord with add_notes '4,7' remains, so root 20 gives 20, 20 + 4 - 1 = 23 and 20
		// + 7 - 1 = 26.
		avvia("UPDATE configurazione SET chords = 1, numero = 3", "DELETE FROM chords WHERE add_notes <> '4,7'");
		List<int> note = suonate(esegui("tap button2"));
		note.Sort();
		Assert.Equal(new []{ 20, 23, 26 }, note);
	}
}
