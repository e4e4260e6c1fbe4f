/*
 * Connects a TCP client to a server to log in, and models props whose install state is an int
 * counter. MiteNoNet resolves its host in the constructor, so Login is the only call that goes
 * over the network. Login sends one framed message and blocks until a full reply frame arrives.
 * Prop starts its counter at 90, so a new prop already reports as installed.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Net;
using System.Net.Sockets;

public class MiteNoNet
{
	protected string m_strUuid="";
	protected string m_strPw="";
	private int m_iProgress=0;
	protected int m_iVer=0;
	private IPAddress m_Addr;
	private string m_strIP="127.0.0.1";
	private int m_iPort=6100;
	
	protected Socket m_ClientSocket=new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp);
	protected byte[] m_Receives=new byte[1024];
	
	public MiteNoNet(string strIP,int iPort,string strUuid, int iVer)
	{
		m_strIP=strIP;
		m_iPort=iPort;
		m_strUuid=strUuid;
		m_iVer=iVer;
		
		m_strPw="LOGIN_PASSWORD_PLACEHOLDER";
		
		try
		{
			m_Addr=IPAddress.Parse(m_strIP);    //按IP解析
		}catch
		{
			m_Addr=null;
		}
		// If the string is not an IP literal, the first DNS address is used, and a failed lookup
		// throws out of the constructor.
		if(m_Addr==null)
		{
			IPHostEntry Entry=Dns.GetHostEntry(strIP);  //域名解析
			m_Addr=Entry.AddressList[0];
		}
	}
	
	public int Progress
	{
		set
		{ 
			lock(this)
			{
				m_iProgress=value;
			}
		}
		get
		{ 
			return m_iProgress; 
		}
	}
	
	
	public bool Login()
	{
		DateTime now=System.DateTime.Now;
		string strTime;
		strTime=now.ToString("HH-mm-ss");
		
		
		try
		{
			m_ClientSocket.Connect(new IPEndPoint(m_Addr,m_iPort));
			
			//发送登录信息
			NetTag SendTag=new NetTag();
			SendTag.AddUInt(-1, 0);
			SendTag.AddUShort(5);
			SendTag.AddString(m_strUuid);
			SendTag.AddString(m_strPw);
			SendTag.AddByte(11);
			SendTag.AddUInt(-1, (uint)m_iVer);
			// Index 0 targets the uint that was first added as 0, giving it the message's total
			// byte count.
			SendTag.AddUInt(0, (uint)SendTag.GetCount());
			m_ClientSocket.Send(SendTag.GetByte());
			//接收数据
			NetTag RecvTag=new NetTag();
			while(true)
			{
				int iLen=m_ClientSocket.Receive(m_Receives);
				if(iLen<=0) return false;
				RecvTag.Add(m_Receives, 0, iLen);
				// A reply is complete once 6 header bytes are in and the length in its first uint
				// fits what has been gathered. Until then, partial reads keep accumulating.
				if(RecvTag.GetCount()<6)continue;
				RecvTag.SetPos(0);
				int iTag=(int)RecvTag.ReadUInt();
				if(iTag>RecvTag.GetCount()) continue;
				break;
			}
			RecvTag.SetPos(6);
			// The result byte follows the uint and ushort header, and only 1 counts as success.
			int iResult=RecvTag.ReadByte();
			if(iResult!=1) return false;
		}catch
		{
			return false;
		}
		return true;
	}
}

public class Prop
{
	protected SafeNumber m_Install=new SafeNumber(90);
	
	public Prop()
	{
	}
	
	public virtual void SetInstall(int iInstall)
	{
		m_Install.Set(iInstall);
	}
	
	public virtual void SetInstall(bool bInstall)
	{
		if(bInstall)
		{
			m_Install.Set(1);
		}else
		{
			m_Install.Set(0);
		}
	}
	
	public virtual bool IsInstall()
	{
		if(m_Install.Get()>=1) return true;
		return false;
	}
	
	public virtual int GetInstall()
	{
		return m_Install.Get();
	}
}

public class PropAdAllDel:Prop
{
	public PropAdAllDel()
	{
	}
}

public class PropAdGameDel:Prop
{
	public PropAdGameDel()
	{
	}
}

public class PropStarAdd1:Prop
{
	public PropStarAdd1()
	{
	}
	
	/// <summary>
	/// Counts up or down instead of setting 1 or 0, so true on a new prop gives 91.
	/// </summary>
	public override void SetInstall(bool bInstall)
	{
		if(bInstall)
		{
			m_Install.Set(m_Install.Get()+1);
		}else
		{
			m_Install.Set(m_Install.Get()-1);
		}
	}
}
