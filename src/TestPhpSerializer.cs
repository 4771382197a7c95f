/*
 * Round-trips values through PHPSerializer and logs the results. A packs its five fields into an
 * ArrayList in a fixed order and unpacks them by index. Start serializes a list holding an A and
 * two strings, logs the ASCII bytes, then deserializes it back into an ArrayList and logs its
 * entries.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using System;

public class TestPhpSerializer : MonoBehaviour
{
	public class A : Serializable
	{
		public int a = 1;
		public float b = 2.0f;
		public bool c = true;
		public string d = "d";
		public char e = 'e';
		
		public A ()
		{
			
		}
		
		/// <summary>
		/// The element order here must match the indexes UnSerialize reads back.
		/// </summary>
		public byte[] Serialize ()
		{
			ArrayList al = new ArrayList ();
			al.Add (a);
			al.Add (b);
			al.Add (c);
			al.Add (d);
			al.Add (e);
			return PHPSerializer.Serialize (al);
		}
		
		public void UnSerialize (byte[] ss)
		{
			// The casts fail if the deserialized elements do not come back with the same runtime
			// types that were added.
			ArrayList al = (ArrayList)PHPSerializer.UnSerialize (ss, typeof(ArrayList));
			a = (int)(al [0]);
			b = (float)(al [1]);
			c = (bool)(al [2]);
			d = (string)(al [3]);
			e = (char)(al [4]);
		}
	}

	// Use this for initialization
	void Start ()
	{
		A a = new A ();
		a.a = 1;
		a.b = 2.0f;
		a.c = true;
		a.d = "d";
		a.e = 'e';
		ArrayList v = new ArrayList ();		
		v.Add (a);
		v.Add ("b");
		v.Add ("c");
		Debug.Log (v is ArrayList);
		byte[] vv = PHPSerializer.Serialize (v);
		Debug.Log (Encoding.ASCII.GetString (vv));
		ArrayList vu = (ArrayList)PHPSerializer.UnSerialize (vv, typeof(ArrayList));
		Debug.Log (vu);
		Debug.Log (vu [0]);
		Debug.Log (vu [1]);
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
