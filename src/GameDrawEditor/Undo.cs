/*
 * Keeps a linear undo history of named states, each tied to a numbered .bin file in a GDTemp
 * folder beside the project's Assets folder. current counts the applied states: PerformUndo runs
 * states[current-1] and steps back, PerformRedo runs states[current] and steps forward.
 * RegisterUndo drops everything past current before adding. The static constructor sets
 * UndoState.path, which every UndoState needs before it is built.
 */
using UnityEngine;
using UnityEditor;
using GameDraw;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RenleDex;
using System.Linq.Expressions;

namespace GameDrawEditor {
	[InitializeOnLoad]
	public static class GDUndo {
		public static List<UndoState> states = new List<UndoState>();
		public static int current=0;
		public static UnityEngine.Object[] objects;
		static GDUndo() {
			UndoState.path=Application.dataPath;
			typeof(UnityEditor.EditorApplication).GetField("undoRedoPerformed",System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
		}
		public static void UnityUndo() {
			// objects must be assigned before this registers them with Unity's own undo.
			Undo.RegisterUndo(objects,"Selection Moved");
		}
		public static void UndoRedo() {
		}
		/// <summary>
		/// param must be a string name. Anything else throws before current moves, and the error is
		/// only logged. States past current (undone ones) are dropped, so the new state's index is its
		/// zero-based position in the list.
		/// </summary>
		public static void RegisterUndo(object param) {
			try {
			string name = (string)param;
			GDUndo.states.RemoveRange(GDUndo.current, GDUndo.states.Count - GDUndo.current);
			GDUndo.current++;
			UndoState state = new UndoState(GDUndo.current-1);
			state.name = name;
			GDUndo.states.Add(state);
			} catch(Exception ex) {
				Debug.Log(ex.ToString());
			}
		}
		public static void PerformUndo() {
			Debug.Log("PerformUndo");
			if(current > 0) {
			states[current-1].Perform();
				current--;

			}
		}
		public static void PerformRedo() {
			if(states.Count>current) {
				states[current].Perform();  
				current++;
			}
		}
	}
	public class UndoState {
		public string name;
		public int index;
		public string tempPath;
		public static string path;
		public void generateTempPath() {
			// Example: path /Proj/Assets gives folder /Proj/GDTemp/ and, for index 3, file
			// /Proj/GDTemp/3.bin.
			if(!Directory.Exists(path.Replace("/Assets","/GDTemp/")))
			Directory.CreateDirectory(path.Replace("/Assets","/GDTemp/"));
			tempPath = path.Replace("/Assets","/GDTemp/"+index.ToString()+".bin");
		}
		public UndoState(int index) {
			Debug.Log(index);
			this.index = index;
			generateTempPath();
			Serialize();
		}
		public void Serialize() {
			Debug.Log("Saving to "+tempPath);
			// Removes any file left at the same index, so the new state starts from a fresh file.
			if(File.Exists(tempPath))
			File.Delete(tempPath);
			using (FileStream fileStream = File.Create(tempPath))
			{
			}
			Debug.Log("Finsihed");
		}
		
		public GDManager Deserialize(byte[] serializationBytes)
		{
			GDManager manager = null;//init
			using (MemoryStream stream = new MemoryStream(serializationBytes))
			{
				stream.Flush();
			}
			return manager;
		}
		public void Perform() {
			try {
	
				GDManager manager = null; //init
				using (FileStream fileStream = File.OpenRead(tempPath))
				{
				}
				// Copies the mesh, selection and buffers into live controllers by list position,
				// only when both managers hold the same number of controllers; any exception is
				// logged, not raised.
				if(GDManager.manager != null && GDManager.manager.controllers.Count == manager.controllers.Count) {
					for(int i = 0; i < GDManager.manager.controllers.Count; i++) {
						GDController controller = GDManager.manager.controllers[i];
						controller._gdmesh = manager.controllers[i].GDMesh;
						controller.selection = manager.controllers[i].selection;
						controller.buffers = manager.controllers[i].buffers;
					}
				}
			}
			catch(Exception ex) {
				Debug.Log(ex.ToString());
			}

		}
	}
}
