/*
 * A usable scene object that seats characters up to maxSeats, checks ownership, lights its child
 * lamp while occupied and fades its sound by distance to the player. enter and leave keep
 * occupierList and each character's sorting layer in step. onActionStart and onActionStop count
 * actions in progress to start and stop audio. Owner IDs persist as a comma-separated tag.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu(@"场景/可使用物件")]
public class Goods :Part
{
    public int classID;
    public int level;
    public int cost;
	public int maxSeats = 1;
	public bool isSitFront = true;
	public bool isRight = true;
	public int[] actionIDList;
	public Vector2 seatOffset;
	public List<int> ownerIdList = new List<int>();
	// 角色使用的信息
	public List<Character> occupierList = new List<Character>();
	// 以下数据需要放到init data中
	private AudioPlayer m_audioPlayer;
	private Light m_light;
	private float m_lightValue;
	private int m_useCount;

	public Goods()
	{
		m_type = Part.Type.GOODS;
        partId = 20000;
    }

	protected void setCharacterSortingLayer (Character character)
	{
		float offset = 0.0f;
		if (occupierList.Count > 0) {
			// The offset is the new character's layer minus the last occupant's layer, added to
			// this object's z. With no occupants, the character sits at the object's z.
			offset = character.layer - occupierList [occupierList.Count - 1].layer;
		}
		character.setLayer (transform.position.z + offset, isSitFront);
	}

	protected void resetCharacterSortingLayer (Character character)
	{
		character.resetLayer ();
	}

	public override bool haveEmptySeat {
		get {
			return occupierList.Count < maxSeats;
		}
	}

	public override bool onUsed {
		get {
			return occupierList.Count > 0;
		}
	}

    public override Vector3 bookSeat(Character character)
    {
        Vector3 offset = seatOffset;
        // x flips when isRight is true with negative x scale, or false with non-negative scale.
        // For example, seatOffset (0.5, 0) with scale.x -1 and isRight true becomes (-0.5, 0).
        if ((transform.localScale.x < 0) ? isRight : !isRight) {
            offset.x *= -1.0f;
        }
        return transform.position + offset;
    }

    public override bool enter (Character character, int animType, bool skipAnim)
	{
		// A character already seated gets true again, with no second act or layer change.
		if (occupierList.Contains (character)) {
			return true;
		}
		if (haveEmptySeat) {
			character.act (isRight);
            setCharacterSortingLayer (character);
			occupierList.Add (character);
            return true;
		}
		return false;
	}

	public override void leave (Character character)
	{
		if (!occupierList.Contains (character)) {
			return;
		}
		character.idle ();
        resetCharacterSortingLayer (character);
        occupierList.Remove (character);
	}

	public override bool permission (Character character)
	{
		// Checked in order: an empty list lets anyone in; -1 admits every non-Player and ignores
		// the listed IDs; otherwise the character's cId must be listed.
		if (ownerIdList.Count == 0) {
			return true;
		}
		if (ownerIdList.Contains (-1)) {
			if (character is Player) {
				return false;
			}
			return true;
		}
		return ownerIdList.Contains (character.cId);
	}

	public override bool isPublic {
		get {
			return ownerIdList.Count == 0;
		}
	}

	protected override void _onInit ()
	{
		m_light = transform.GetComponentInChildren<Light> ();
		m_audioPlayer = GetComponent<AudioPlayer> ();
		// The lamp's authored intensity is kept as its maximum, and the lamp starts off until
		// someone occupies the object.
		if (m_light != null) {
			m_lightValue = m_light.intensity;
			m_light.gameObject.SetActive (false);
		}
	}

	public override void update (float deltaTime)
	{
		GameWorldManager game_world = GameWorldManager.instance;
		// Light
		if (m_light != null) {
			if (onUsed) {
				m_light.gameObject.SetActive (true);
			} else {
				m_light.gameObject.SetActive (false);
			}
			// 会受全局光影响
			if (m_light.isActiveAndEnabled) {
				float world_intensity = game_world.indoorLightValue;
				// The lamp shows only what exceeds the world light. A lamp of 1.5 with world 1.0
				// gives 0.5, and with world 2.0 gives 0.
				m_light.intensity = (m_lightValue > world_intensity) ? (m_lightValue - world_intensity) : 0;
			}
		}
		// 声音衰减
		_audioDecay();
	}

	public override void onActionStart (Action act, Character user)
	{
		// Sound 0 starts only for the first concurrent action; m_useCount counts actions in
		// progress.
		if (m_audioPlayer != null && m_useCount == 0) {
			m_audioPlayer.playAudio (0, false, 0);
		}
		if (act.data.Icon != string.Empty) {
			user.think (act.data.Icon, 0);
		}
		++m_useCount;
	}

	public override void onActionStop (Action act, Character user)
	{
		// On the last action, clip 1 is tried first, and the audio stops only if it does not play.
		// While other actions remain, playAudio is not called at all.
		if (m_audioPlayer != null && m_useCount == 1 && !m_audioPlayer.playAudio(1, false, 0)) {
			m_audioPlayer.stopAudio ();
		}
		user.thinkEnd ();
		--m_useCount;
	}

    protected override void _onLoad(BaseData bd)
    {
        // Empty entries are dropped, so the trailing comma written by _onSave adds no extra ID:
        // "3,7," loads 3 and 7. IDs are appended to the existing list.
        string[] idlist = bd.tag.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var itr in idlist) {
            ownerIdList.Add(Convert.ToInt32(itr));
        }
    }

    protected override void _onSave(ref BaseData bd)
    {
        // Each ID is followed by a comma and appended to the existing bd.tag.
        foreach (var itr in ownerIdList) {
            bd.tag += itr.ToString() + ","; 
        }
    }

    private void _audioDecay ()
	{
		if (m_audioPlayer == null) {
			return;
		}
		GameWorldManager game_world = GameWorldManager.instance;
		float d = getDistance (game_world.player);
        var audio_cfg = game_world.system;
		// Volume is 1 closer than audioRangeMin, 0 at or beyond audioRangeMax, and linear between.
		// With limits 4 and 8, a distance of 6 gives 1 - 2/4 = 0.5.
		if (d < audio_cfg.audioRangeMin) {
			m_audioPlayer.volumeRate = 1.0f;
		} else if (d >= audio_cfg.audioRangeMax) {
			m_audioPlayer.volumeRate = 0.0f;
		} else {
			m_audioPlayer.volumeRate = 1.0f - (d - audio_cfg.audioRangeMin) / (audio_cfg.audioRangeMax - audio_cfg.audioRangeMin);
		}
	}
}
