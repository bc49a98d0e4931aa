/*
 * Holds the game's saved progress and converts it to and from a SerializationInfo through
 * ISerializable. The state covers six fleet slots, 13 stage records, lock, info and level flags,
 * the score and several booleans. The list properties turn the flat arrays into object lists and
 * back, with -1 marking an empty fleet slot.
 */
using System;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace PuzzleGameDemo
{
	/// <summary>
	/// A fleet slot's ship: No is its index in Board.Ship.
	/// </summary>
	public class MyShip
	{
		public int No;

		public MyShip(int no)
		{
			No = no;
		}
	}

	[Serializable]
	public class Data : ISerializable
	{
		public int[] No = new int[6];
		public int Version;
		public int score;
		public bool fullVersion;

		public int[] Seisan = new int[13];
		public int[] Type = new int[13];
		
		public bool[] Lock = new bool[21];
		public bool[] Info = new bool[10];

		public bool AllClear;
		public bool Addon;
		public int[] Level = new int[21];

		public Data ()
		{

		}


		//以下シリアライズ用クラス

		public List<MyShip> MyShipList {

			get{

				List<MyShip> list = new List<MyShip>();

				list.Clear();
				for(int i=0;i<6;i++){
					// A -1 slot becomes a null entry, so the list always has six items whose
					// positions match No.
					if(No[i]==-1){
						list.Add(null);
						continue;
					}
					list.Add(new MyShip(No[i]));
				}
				return list;
			}
			set{
				List<MyShip> list2 = value;
				// The value must hold at least six entries, and a null entry is stored as -1.
				for(int i=0;i<6;i++){
					if(list2[i]==null){
						No[i] = -1;
						continue;
					}
					No[i] = list2[i].No;
				}
			}
		}

		public List<Stage> MyStageList {

			get{

				List<Stage> list = new List<Stage>();
				
				list.Clear();
				// Each read builds new Stage objects, so editing them changes nothing here until
				// the list is assigned back through the setter.
				for(int i=0;i<13;i++){
					Stage one = new Stage();
					one.Seisan = Seisan[i];
					one.Type = Type[i];
					list.Add(one);
				}
				return list;
			}
			set{
				List<Stage> list2 = value;
				for(int i=0;i<13;i++){
					Seisan[i] = list2[i].Seisan;
					Type[i] = list2[i].Type;
				}
			}
		}
		/// <summary>
		/// Write-only: copies Lock from the first 11 ships into Lock[0] to Lock[10], and entries 11
		/// to 20 keep their values.
		/// </summary>
		public Ship[] ShipList {


			set{
				Ship[] list2 = value;
				for(int i=0;i<11;i++){
					Lock[i] = list2[i].Lock;
				}
			}
		}

		/// <summary>
		/// Deserialization constructor that reads the keys GetObjectData writes, replacing the
		/// default arrays with the stored ones.
		/// </summary>
		public Data (SerializationInfo info, StreamingContext context) {
			score = (int)info.GetValue("score", typeof(int));
			No = (int[])info.GetValue("No", typeof(int[]));
			fullVersion = (bool)info.GetValue("fullVersion", typeof(bool));

			Seisan = (int[])info.GetValue("Seisan", typeof(int[]));
			Type = (int[])info.GetValue("Type", typeof(int[]));

			Lock = (bool[])info.GetValue("Lock", typeof(bool[]));
			Info = (bool[])info.GetValue("Info", typeof(bool[]));

			Level = (int[])info.GetValue("Level", typeof(int[]));

			// AllClear and Addon are read inside try blocks, so saved data without these keys
			// still loads and leaves them false.
			try{
			AllClear = (bool)info.GetValue("AllClear", typeof(bool));
			}catch(Exception){
			}
			try{
			Addon = (bool)info.GetValue("Addon", typeof(bool));
			}catch(Exception){
			}

		}

		
		public void GetObjectData (SerializationInfo info, StreamingContext context) {
			// Any exception is caught and only its message is printed, so values added before the
			// failure stay in info.
			try{
			info.AddValue("score", score, typeof(int));
			info.AddValue("No", No, typeof(int[]));
			info.AddValue("fullVersion", fullVersion, typeof(bool));

			info.AddValue("Seisan", Seisan, typeof(int[]));
			info.AddValue("Type", Type, typeof(int[]));

			info.AddValue("Lock", Lock, typeof(bool[]));
			info.AddValue("Info", Info, typeof(bool[]));

			info.AddValue("Level", Level, typeof(int[]));

			info.AddValue("AllClear", AllClear, typeof(bool));
			info.AddValue("Addon", Addon, typeof(bool));
			}catch(Exception e){


				Console.WriteLine(e.Message);
			}
		}

	}
}
