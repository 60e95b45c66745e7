/*
 * A scene part that links this gate, by gateID, to a gate in a target scene. Its load and save
 * read and write the three fields in the same fixed binary order.
 */
using System.IO;
using UnityEngine;

public class Gate : Part
{
	public int gateID;
	// 地点
	public string targetScene;	// 地点
	public int targetGateID; // 位置

	public Gate()
	{
		m_type = Part.Type.GATE;
		partId = -10;
	}

	void Start ()
	{
	}
	
	void Update ()
	{
	}

	protected override void _onLoad(BinaryReader reader)
	{
		gateID = reader.ReadInt32 ();
		targetScene = reader.ReadString ();
		targetGateID = reader.ReadInt32 ();
	}

	protected override void _onSave(BinaryWriter writer)
	{
		writer.Write (gateID);
		writer.Write (targetScene);
		writer.Write (targetGateID);
	}
}
