/*
 * Keeps the game world's time, player and NPC starting data and per-frame logic, and handles no
 * display. Each frame, update turns real seconds into game seconds through SystemConfig. Unless
 * the game is paused, an aside is counted or an event is running, it then advances characters, the
 * WorldData clock, events, lights, music and the current scene. WorldData stores time as one
 * seconds counter, derives year, season, day, hour and minute from it, and fires registered
 * delegates when these roll over. Season crossings call back into onSeasonYearChanged to build a
 * time-change aside. init finds the player that resetGameData later needs.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

// 游戏世界（仅做数据管理和游戏逻辑的实现，不参与显示）
public class GameWorldManager : MonoBehaviour
{
	// 实例
	private static GameWorldManager m_instance;

	/// <summary>
	/// Tuning values read each frame by update and by other components. With ratio_gameTimeToReal
	/// 60 and rate_gameTime 1, one real second becomes 60 game seconds.
	/// </summary>
	[Serializable]
	public class SystemConfig
	{
		public bool pause; // 暂停游戏时间
		public float ratio_gameTimeToReal = 60.0f; // 现实1S对应游戏时间
		public int ratio_dayToSeason = 1; // 一季对应游戏天数
		public float rate_gameTime = 1.0f; // 游戏时间倍率
		public float act_minRealTime = 5.0f; // 角色活动完成最小所需现实时间
		/// <summary>
		/// 60*30 is 1800 game seconds; the maximum below is 60*60*3 = 10800.
		/// </summary>
		public int act_minTimeRange = 60 * 30; // 角色活动完成最小所需游戏时间
		public float act_maxRealTime = 10.0f; // 角色活动完成最大所需现实时间
		public int act_maxTimeRange = 60 * 60 * 3; // 角色活动完成最大所需游戏时间
        public float eventCDTime = 3600.0f; // 事件触发CD
        public float changeSceneCostTime = 1800.0f;
        public int character2ndFaceAge = 12;
        public float characterTalkDist = 3f;
        /// <summary>
        /// Goods._audioDecay uses these two distances as the full-volume limit and the silent limit
        /// of a linear fade.
        /// </summary>
        public float audioRangeMin = 4;
        public float audioRangeMax = 8;
	}

	// 世界数据
	[Serializable]
	public class WorldData
	{
		/// <summary>
		/// Each delegate receives how many units were crossed in one update. This can be more than
		/// 1 after a large jump, or negative when a setter moves time backwards.
		/// </summary>
		public delegate void onMinuteChanged (int addMinute);
		public delegate void onHourChanged (int addHour);
		public delegate void onDayChanged (int addDay);
		public delegate void onSeasonChanged (int addSeason);
		public delegate void onYearChanged (int addYear);
		private onMinuteChanged _onMinuteChangedEvent;
		private onHourChanged _onHourChangedEvent;
		private onDayChanged _onDayChangedEvent;
		private onSeasonChanged _onSeasonChangedEvent;
		private onYearChanged _onYearChangedEvent;
		public void registerMinuteChangedEvent (onMinuteChanged minute)
		{
			_onMinuteChangedEvent += minute;
		}

		public void registerHourChangedEvent (onHourChanged hour)
		{
			_onHourChangedEvent += hour;
		}

		public void registerDayChangedEvent (onDayChanged day)
		{
			_onDayChangedEvent += day;
		}

		public void registerSeasonChangedEvent (onSeasonChanged season)
		{
			_onSeasonChangedEvent += season;
		}

		public void registerYearChangedEvent (onYearChanged year)
		{
			_onYearChangedEvent += year;
		}

		public void releaseMinuteChangedEvent (onMinuteChanged minute)
		{
			_onMinuteChangedEvent -= minute;
		}

		public void releaseHourChangedEvent (onHourChanged hour)
		{
			_onHourChangedEvent -= hour;
		}

		public void releaseDayChangedEvent (onDayChanged day)
		{
			_onDayChangedEvent -= day;
		}

		public void releaseSeasonChangedEvent (onSeasonChanged season)
		{
			_onSeasonChangedEvent -= season;
		}

		public void releaseYearChangedEvent (onYearChanged year)
		{
			_onYearChangedEvent -= year;
		}

		public int year {
			get {
				// A year is 4 seasons of _ratio_dayToSeason days of 86400 seconds each. With ratio
				// 1 a year is 345600 seconds, so a counter of 700000 reads as year 2.
				return (int)(_secTimer / (86400 * _ratio_dayToSeason * 4));
			}
			set {
				// Setters move the clock by the difference through update, so listeners fire as if
				// that time had passed. Setting the year from 2 to 3 with ratio 1 advances the
				// clock 345600 seconds.
				int add = value - year;
				if (add == 0) {
					return;
				}
				update (add * 86400 * _ratio_dayToSeason * 4);
			}
		}

		public int season {
			get {
				// Season wraps at 4. The day getter below wraps at _ratio_dayToSeason, so with
				// ratio 1 the day is always 0.
				return (int)(_secTimer / (86400 * _ratio_dayToSeason)) % 4;
			}
			set {
				int add = value - season;
				if (add == 0) {
					return;
				}
				update (add * 86400 * _ratio_dayToSeason);
			}
		}

		public int day {
			get {
				return (int)(_secTimer / 86400) % _ratio_dayToSeason;
			}
			set {
				int add = value - day;
				if (add == 0) {
					return;
				}
				update (add * 86400);
			}
		}

		public int hour {
			get {
				return (int)(_secTimer / 3600) % 24;
			}
			set {
				int add = value - hour;
				if (add == 0) {
					return;
				}
				update (add * 3600);
			}
		}

		public int minute {
			get {
				return (int)(_secTimer / 60) % 60;
			}
			set {
				int add = value - minute;
				if (add == 0) {
					return;
				}
				update (add * 60);
			}
		}

		public int second {
			get {
				return (int)_secTimer % 60;
			}
			set {
				int add = value - second;
				if (add == 0) {
					return;
				}
				update (add);
			}
		}

		/// <summary>
		/// Snapshots each unit, advances the counter, then cascades downward. Once a larger unit
		/// has changed, the next unit's change is the crossed amount times its size plus the
		/// difference in its reading. Listeners then fire from minute up to year.
		/// </summary>
		public void update (float deltaTime)
		{
			// 现在时间
			int oldYear = year;
			int oldSeason = season;
			int oldDay = day;
			int oldHour = hour;
			int oldMinute = minute;
			// 每个时间单位的累积
			int intervalTime = 0;
			// 更新当前时间
			_secTimer += deltaTime;
			// 是否产生过时间变动
			bool yearChangeFlag = false;
			bool seasonChangeFlag = false;
			int yearChangeValue = 0;
			int seasonChangeValue = 0;
			int dayChangeValue = 0;
			int hourChangeValue = 0;
			int minuteChangeValue = 0;
			// 跨年了
			if (oldYear != year) {
				yearChangeFlag = true;
				yearChangeValue = intervalTime = year - oldYear;
				_yearBuffer += yearChangeValue;
			}
			// 跨季节了
			if (intervalTime > 0 || oldSeason != season) {
				seasonChangeFlag = true;
				// With ratio 1, starting at year 0, season 3, 23:50 and adding 1200 seconds: year
				// change 1, season 1*4+0-3 = 1, day 1*1+0-0 = 1, hour 1*24+0-23 = 1, minute
				// 1*60+10-50 = 20.
				int seasonChange = (intervalTime > 0) ? (intervalTime * 4 + season - oldSeason) : (season - oldSeason);
				intervalTime = seasonChange;
				seasonChangeValue = seasonChange;
				_seasonBuffer += seasonChangeValue;
			}
			// 跨天了
			if (intervalTime > 0 || oldDay != day) {
				int dayChange = (intervalTime > 0) ? (intervalTime * _ratio_dayToSeason + day - oldDay) : (day - oldDay);
				intervalTime = dayChange;
				dayChangeValue = dayChange;
			}
			// 跨小时了
			if (intervalTime > 0 || oldHour != hour) {
				int hourChange = (intervalTime > 0) ? (intervalTime * 24 + hour - oldHour) : (hour - oldHour);
				intervalTime = hourChange;
				hourChangeValue = hourChange;
			}
			// 跨分钟了
			if (intervalTime > 0 || oldMinute != minute) {
				int minuteChange = (intervalTime > 0) ? (intervalTime * 60 + minute - oldMinute) : (minute - oldMinute);
				intervalTime = minuteChange;
				minuteChangeValue = minuteChange;
			}
			// 分钟事件
			if (minuteChangeValue != 0 && _onMinuteChangedEvent != null) {
				_onMinuteChangedEvent (minuteChangeValue);
			}
			// 小时事件
			if (hourChangeValue != 0 && _onHourChangedEvent != null) {
				_onHourChangedEvent (hourChangeValue);
			}
			// 天事件
			if (dayChangeValue != 0 && _onDayChangedEvent != null) {
				_onDayChangedEvent (dayChangeValue);
			}
			// 季事件
			if (seasonChangeFlag) {
				if (_onSeasonChangedEvent != null) {
					_onSeasonChangedEvent (seasonChangeValue);
				}
				// 年
				if (yearChangeFlag) {
					if (_onYearChangedEvent != null) {
						_onYearChangedEvent (yearChangeValue);
					}
					// This runs on every season crossing, with true when a year also changed, and
					// goes through the static instance set in Awake.
					GameWorldManager.instance.onSeasonYearChanged (true);
				} else {
					GameWorldManager.instance.onSeasonYearChanged (false);
				}
			}
		}

		public void reset (double secTimer = 0)
		{
			// Sets the counter directly without firing any listener. Through the getters, the
			// 22320 passed by resetGameData reads as hour 6, minute 12.
			_secTimer = secTimer;
		}

		public void setDayToSeasonRatio (int r)
		{
			// The getters divide and take a modulo by this ratio, so it must not be 0. update
			// copies it from SystemConfig every frame.
			_ratio_dayToSeason = r;
		}

		private double _secTimer;
		private int _yearBuffer;
		private int _seasonBuffer;
		private int _ratio_dayToSeason = 1;
	}

	public SystemConfig system;
	public WorldData worldData;
	public GameEventManager eventManager = new GameEventManager ();
	public GameSceneManager sceneManager;
    public GameCharacterManager characterManager;
    public Light outdoorLight;
    public Light indoorLight;
    /// <summary>
    /// Indoor intensity captured in Awake. In the evening, _updateLight sets the indoor light so
    /// that indoor plus outdoor equals this value.
    /// </summary>
    private float m_indoorLightValue;
	// 数据
	// 角色
	private Player m_player;
	private int m_oldYear;
	// 逻辑
	private float m_gameTimeSecTimer; // 游戏时间累计（秒）
	private float m_gameDeltaTime;
    // 游戏辅助节目
    private GameAside m_timeChangeAside;
    private bool m_needUpdateTimeChangedAside = false;
    /// <summary>
    /// Marks whether the evening sound has played, so that the light sound plays once on entering
    /// 19:00–23:00 and once on leaving it.
    /// </summary>
    private bool m_lightAudioFlag = false;
    private AudioPlayer m_lightAudio;
    private int m_gameAsideCount;

    /// <summary>
    /// While this is above zero, update stops game time. closeTimeAside decrements it.
    /// </summary>
    public int gameAsideCount { get { return m_gameAsideCount; } set { m_gameAsideCount = value; } }

    /// <summary>
    /// Sum of the current outdoor and indoor intensities; Goods subtracts it from its own lamp
    /// strength.
    /// </summary>
    public float indoorLightValue { get { return outdoorLight.intensity + indoorLight.intensity; } }
    public static GameWorldManager instance { get { return m_instance; } }
	public Player player { get { return m_player; } }
    public float gameDeltaTime { get { return m_gameDeltaTime; } }

	// Use this for initialization
	void Awake ()
	{
		// Sets the singleton and reads indoorLight at once, so the indoor light must already be
		// assigned when the object wakes.
		m_instance = this;
        m_indoorLightValue = indoorLight.intensity;
        m_lightAudio = indoorLight.GetComponent<AudioPlayer>();
    }

	void Start ()
	{
	}

	// 初始化世界
	public bool init ()
	{
        // 加载游戏场景元信息
        if (!sceneManager.loadData ()) {
			Debug.LogError ("Not found GameScene Data!!!");
			return false;
		}
		m_player = transform.FindChild ("Player").GetComponent<Player> ();
		if (m_player == null) {
			Debug.LogError ("Not found player!!!");
			return false;
		}
        characterManager.init(this, m_player);
        // After game data loads, _onGameDataLoaded records the loaded year.
        MainGame.instance.registerOnGameDataLoadedEvent (_onGameDataLoaded);
		// 场景
		sceneManager.registerSceneEvent (_beforeGameSceneChange, _onGameSceneChanged);
		// 事件
		eventManager.init ();
        // 清除角色和摘要
        characterManager.setActive(false);
        return true;
	}

	// 更新
	public void update (float deltaTime)
	{
		// 计算年，季，天
		worldData.setDayToSeasonRatio (system.ratio_dayToSeason);
		// 暂停游戏时间
        if (system.pause || m_gameAsideCount > 0 || eventManager.onEvent) {
			return;
		}
		// For example, deltaTime 0.02 with rate 1 and ratio 60 gives timeInterval 0.02 and
		// gameDeltaTime 1.2. Characters get the scaled real time; everything in onGameTimeUpdate
		// gets game seconds.
		float timeInterval = deltaTime * system.rate_gameTime; // 游戏时间秒
		float gameDeltaTime = timeInterval * system.ratio_gameTimeToReal; // 游戏逻辑时间秒
		// 角色时间更新
		characterManager.update(timeInterval);
		onGameTimeUpdate (gameDeltaTime);
	}

	// 游戏小时更新
	public void onGameTimeUpdate (float gameDeltaTime)
	{
		// 时间delta
		m_gameDeltaTime = gameDeltaTime;
		// 世界时间更新
		worldData.update (gameDeltaTime);
		// 事件显示
		eventManager.update (gameDeltaTime);
		// 角色更新
		characterManager.onGameTimeUpdate(gameDeltaTime);
		// 灯光
		_updateLight ();
		// BGM更新
        _updateBgm();
        // 更新场景
        sceneManager.currentScene.update(gameDeltaTime);
	}

    // 季，年更新
    public void onSeasonYearChanged(bool yearChanged)
    {
        // Fills a new aside. Row 0 holds the season name and row 1 the names of buffs whose Flag
        // matches mask 2. Rows 2 and 3 are cleared, then filled with age text only when the year
        // changed.
        m_needUpdateTimeChangedAside = true;
        m_timeChangeAside = PrefabFactory.instance.create<GameAside>(DataPathManager.resPrefabLoadPath + "Aside/TimeUpdateAside");
        string[] seasons = new string[4] { "春", "夏", "秋", "冬" };
        // season is 0 to 3 from its modulo getter, so it indexes the four names directly.
        m_timeChangeAside.setText(0, 0, seasons[worldData.season]);
        string buff_string = string.Empty;
        foreach (var itr in player.buffController.buffs) {
            if (Func.IsSomeValueInMask(itr.data.Flag, 2)) {
                // Names are joined with newlines and no trailing newline, so buffs A, B and C give
                // "A\nB\nC".
                if (buff_string != string.Empty) {
                    buff_string += '\n';
                }
                buff_string += itr.data.Name;
            }
        }
        m_timeChangeAside.setText(0, 1, buff_string);
        m_timeChangeAside.setText(0, 2, string.Empty);
        m_timeChangeAside.setText(0, 3, string.Empty);
        // 容貌更新
        if (yearChanged) {
            m_timeChangeAside.setText(0, 2, "你" + player.info.Age + "岁了");
            Dictionary<int, TBL_HumanAgeRate> configs = TableDataManager<TBL_HumanAgeRate>.instance.tbls;
            TBL_HumanAgeRate config;
            // Age text appears only when the table has a row keyed by the whole-number age;
            // otherwise row 3 stays empty.
            if (configs.TryGetValue((int)player.info.Age, out config)) {
                m_timeChangeAside.setText(0, 3, config.AsideText);
            }
        }
        m_timeChangeAside.start();
    }

    public void closeTimeAside ()
    {
        // The null check means a second call does nothing, so the count drops only once per aside.
        if (m_timeChangeAside != null) {
            m_timeChangeAside.destroy();
            m_timeChangeAside = null;
            gameAsideCount --;
        }
    }

	// 重置游戏世界数据
	public void resetGameData ()
	{
        // Clearing the flag lets the evening light sound play again the first time the clock is
        // inside 19:00–23:00.
        m_lightAudioFlag = false;
		// 世界时间
		worldData.reset (22320);
		// 玩家
		_resetPlayerInfo ();
		// npc
		_resetNpcInfo ();
	}

	public void _beforeGameSceneChange ()
	{
	}

	public void _onGameSceneChanged ()
	{
        characterManager.onGameSceneChanged(sceneManager.currentScene);
    }

    public bool inTimeRange (int fromHour, int fromMinute, int toHour, int toMinute)
    {
        // Compares minutes of the day and unrolls ranges that cross midnight. For 19:00–7:00, tm1
        // is 1140 and tm2 is 420+1440 = 1860. At 02:00, m is 120, becomes 1560 and is in range; at
        // 12:00, m becomes 2160 and is out. Both ends are inclusive.
        int m = worldData.hour * 60 + worldData.minute;
        int tm1 = fromHour * 60 + fromMinute;
        int tm2 = toHour * 60 + toMinute;
        if (tm2 < tm1) {
            tm2 += 24 * 60;
        }
        if (m < tm1) {
            m += 24 * 60;
        }
        if (m < tm1 || m > tm2) {
            return false;
        }
        return true;
    }

    private void _updateBgm ()
    {
        // Called every frame: track 1 from 19:00 through 07:00, track 0 otherwise.
        if (inTimeRange (19, 0, 7, 0)) {
            MainGame.instance.playAudio (1);
        } else {
            MainGame.instance.playAudio(0);
        }
    }

	// 时间更新光源
	private void _updateLight ()
	{
		// 室外光源
		if (inTimeRange (4, 0, 21, 0)) {
            outdoorLight.intensity = _outdoorLightValue (4, 21);
		} else {
            outdoorLight.intensity = 0;
		}
        // 室内光源
        if (inTimeRange (19, 0, 23, 0)) {
            if (!m_lightAudioFlag) {
                m_lightAudioFlag = true;
                m_lightAudio.playAudio (0, false, 0);
            }
            // Indoor fills the gap up to the stored value. From 19:00 to 21:00 the outdoor light
            // is still above zero; after 21:00 the indoor light gets the full stored value.
            indoorLight.intensity = m_indoorLightValue - outdoorLight.intensity;
        } else {
            // Leaving the window plays the same clip 0 once more.
            if (m_lightAudioFlag) {
                m_lightAudioFlag = false;
                m_lightAudio.playAudio (0, false, 0);
            }
            indoorLight.intensity = 0;
        }
	}

	// 正玄曲线
	private float _outdoorLightValue (float from, float to)
	{
		// r is hours since from, with minutes as a fraction. At 12:30 with 4–21, r is 8.5 and r2
		// is 0.5, so sin(π/2) = 1, the peak.
		float r = worldData.hour - from + worldData.minute / 60f;
		float r2 = r / (to - from);
		return Mathf.Sin (r2 * Mathf.PI);
	}

	// 加载回调
	private void _onGameDataLoaded ()
	{
		m_oldYear = worldData.year;
	}

	// 重置玩家信息
	private void _resetPlayerInfo ()
	{
		m_player.resetInfo ();
		m_player.cId = 1;
        m_player.faceAgeType = FaceAgeType.KID;
		// 初始化性别
        m_player.info.Gender = UnityEngine.Random.Range(0, 2);
        // Integer Random.Range excludes its maximum, so Gender is 0 or 1. Gender 1 gets face 101
        // and gender 0 gets face 201.
        m_player.faceId = (m_player.info.Gender == 1) ? 101 : 201;
        // 初始化年龄
        m_player.info.Age = 3;
		m_player.info.Money = 0;
		// 初始化体能
		m_player.info.H_Energy_Max = 500f;
		m_player.info.M_Energy_Max = 300f;
		m_player.info.L_Energy_Max = 200f;
		m_player.info.H_Efficiency = 100.0f;
		m_player.info.M_Efficiency = 70.0f;
		m_player.info.L_Efficiency = 40.0f;
		// Energy starts full, at the sum of the three maxima: 200 + 300 + 500 = 1000.
		m_player.info.Energy = m_player.info.L_Energy_Max + m_player.info.M_Energy_Max + m_player.info.H_Energy_Max;
        // 初始化性格
        m_player.info.EI = Func.RandomNumberExclusiveZero();
		m_player.info.SN = Func.RandomNumberExclusiveZero();
		m_player.info.FT = Func.RandomNumberExclusiveZero();
        m_player.info.PJ = Func.RandomNumberExclusiveZero();
        // 初始化属性
        m_player.info.Constitution = 50.0f;
        m_player.info.Wisdom = 50.0f;
		m_player.info.Charisma = 500.0f;
		m_player.info.Survival = 10000;
		m_player.info.Hunger = 500;
		m_player.info.Sleep = 1000;
		m_player.info.Clean = 1000;
		m_player.info.EnvironmentNeed = 1000;
		m_player.info.Happiness = 10000;
		m_player.info.Amusement = 1000;
		m_player.info.Feeling = 500;
		m_player.info.Sexuality = 1000;
		_sexOrientation (m_player.info.Gender);
		m_player.info.Nutrition = 0.0f;
        // 天赋
        m_player.info.Z_Constitution = Func.RandomAptitude ();
        m_player.info.Z_Wisdom = Func.RandomAptitude();
        m_player.info.Z_Charisma = Func.RandomAptitude ();
		m_player.info.Nutrition = 100.0f;
        m_player.subInfo.salary = 15;
        // With salary fixed at 15, this always picks home 1001; the else branch matters only if
        // the salary above changes.
        if (m_player.subInfo.salary <= 20) {
            m_player.subInfo.homeId = 1001;
            m_player.subInfo.sceneList.Add(1001);
        } else {
            m_player.subInfo.homeId = 1002;
            m_player.subInfo.sceneList.Add(1002);
        }
        // Runs last, after homeId and sceneList are filled, and passes the player to findScene.
        sceneManager.defaultScene = sceneManager.findScene(1, m_player).name;
	}

	// 重置NPC信息
	private void _resetNpcInfo ()
	{
		// 性格
		foreach (var itr in characterManager.npcList) {
			// Each NPC is reset and gets new random values for its four personality axes.
			itr.resetInfo ();
            itr.info.EI = Func.RandomNumberExclusiveZero();
            itr.info.SN = Func.RandomNumberExclusiveZero();
            itr.info.FT = Func.RandomNumberExclusiveZero();
            itr.info.PJ = Func.RandomNumberExclusiveZero();
        }
    }

	private void _sexOrientation (float gender)
	{
		// r runs from 0 to 99. For 0–89, MaleSex is the opposite of gender and FemaleSex equals
		// it; 90–95 swaps these; 96–98 sets both to 1; 99 sets both to 0. With gender 1, the first
		// case gives MaleSex 0 and FemaleSex 1.
		int r = UnityEngine.Random.Range (0, 100);
		if (r < 90) {
			m_player.info.MaleSex = Mathf.Abs(gender - 1);
			m_player.info.FemaleSex = m_player.info.Gender;
		} else if (r >= 90 && r < 96) {
			m_player.info.MaleSex = m_player.info.Gender;
			m_player.info.FemaleSex = Mathf.Abs(gender - 1);
		} else if (r >= 96 && r < 99) {
			m_player.info.MaleSex = 1.0f;
			m_player.info.FemaleSex = 1.0f;
		} else if (r == 99) {
			m_player.info.MaleSex = 0.0f;
			m_player.info.FemaleSex = 0.0f;
		} 
	}
}
