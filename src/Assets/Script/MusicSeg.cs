/*
 * Holds one timed beat: its timing, type, scoring and per-play display state. Start copies the
 * configured type into the shown type, clears the show, hide and NoGreate flags, and rolls whether
 * CRIT is shown and which score is displayed. Restart rolls the same way but leaves ShowType and
 * NoGreate as they are.
 */
using UnityEngine;

public class MusicSeg {
	private int m_iID;  //索引
	private float m_fTimeStart;  //开始时间
	private int m_iTimeSpan;  //长按按下后长按时间，tap类型下该时间无效，长按音符需要按下的时间，golden放置时间，goldenbomb无效时间
	//接龙，圆圈放置的时间(此时间后红心期间放置的音符可接龙) 暗星，暗炸弹无效时间
	//双击间隔时间 鱼 放置时间 小奶牛状态时间
	//circleBomb请外到达碰撞圈时间 redCircle红色圆圈收缩时间 subAll 左上角无效时间
	//redFly随机飞出前停留的时间 星出现后在地面等待的时间 奶牛按键间隔时间
	//双击停止的时间 终点显示光的动画时间
	private int m_iScore;    //基础分数
	private int m_iCritPer;    //显示为CRIT的概率
	private int m_iCritScore;    //显示CRIT时的分数
	private bool m_bShowCrit;    //是否显示CRIT
	private int m_iShowCritScore;    //最后显示的分数
	private int m_iButtonID;  //按键图象背景图片的ID
	private BeatType m_iType;   //类型
	private BeatType m_iShowType;  //此次显示的类型
	private int m_iTypeValue;   //类型的对应值
	
	private int m_iParam;   //未用
	
	private bool m_bShow;  //此段代码是否已经显示
	public bool m_bHide;  //准备被隐掉
	public bool m_bNoGreate;
	
	public MusicSeg(){
	}
	public int ID
	{
		set { m_iID = value; }
		get { return m_iID; }
	}
	
	public float TimeStart
	{
		set { m_fTimeStart = value; }
		get { return m_fTimeStart; }
	}
	public int TimeSpan
	{
		set { m_iTimeSpan = value; }
		get { return m_iTimeSpan; }
	}
	
	public int Score
	{
		set { m_iScore = value; }
		get { return m_iScore; }
	}
	public int CritPer
	{
		set { m_iCritPer = value; }
		get { return m_iCritPer; }
	}
	public int CritScore
	{
		set { m_iCritScore = value; }
		get { return m_iCritScore; }
	}
	public bool ShowCrit
	{
		set { m_bShowCrit = value; }
		get { return m_bShowCrit; }
	}
	public int ShowCritScore
	{
		set { m_iShowCritScore = value; }
		get { return m_iShowCritScore; }
	}
	public int ButtonID
	{
		set { m_iButtonID = value; }
		get { return m_iButtonID; }
	}
	public BeatType Type
	{
		set { m_iType = value; }
		get { return m_iType; }
	}
	public BeatType ShowType
	{
		set { m_iShowType = value; }
		get { return m_iShowType; }
	}
	public int TypeValue
	{
		set { m_iTypeValue = value; }
		get { return m_iTypeValue; }
	}
	
	public int Param
	{
		set { m_iParam = value; }
		get { return m_iParam; }
	}
	
	public bool Show
	{
		set { m_bShow = value; }
		get { return m_bShow; }
	}
	
	public bool Hide
	{
		set { m_bHide = value; }
		get { return m_bHide; }
	}
	
	public bool NoGreate
	{
		set { m_bNoGreate = value; }
		get { return m_bNoGreate; }
	}
	
	public void Start()
	{
		m_iShowType = m_iType;
		m_bShowCrit = false;
		m_iShowCritScore = m_iScore;
		m_bShow = false;
		m_bHide = false;
		m_bNoGreate = false;
		
		// Random.Range with integer bounds excludes the upper bound, so iPer runs from 0 to 99.
		// With CritPer 30, the values 0 to 29 show CRIT, about 30 percent of the time.
		int iPer = Random.Range(0, 100);
		if(iPer<m_iCritPer)
		{
			m_bShowCrit = true;
		}
		// The displayed score is drawn whether or not CRIT was rolled. Because integer Range
		// excludes the top, Score 100 and CritScore 150 give a value from 100 to 149.
		m_iShowCritScore = Random.Range(m_iScore, m_iCritScore);
	}
	
	public void Restart()
	{
		m_bShowCrit = false;
		m_iShowCritScore = m_iScore;
		m_bShow = false;
		m_bHide = false;
		
		// This is the same roll as in Start, with CritPer read as a percentage out of 0 to 99.
		int iPer = Random.Range(0, 100);
		if(iPer<m_iCritPer)
		{
			m_bShowCrit = true;
		}
		m_iShowCritScore = Random.Range(m_iScore, m_iCritScore);
	}
}
