/*
 * AddCommentToQueue stores comments in order through the static Get that Awake sets; each Update
 * logs at most one, so comments queued together come out on successive frames.
 */
using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// Says the queued comments, one a frame.
/// </summary>
public class SystemCommentator : MonoBehaviour
{
	/// <summary>
	/// Null until Awake runs; the last SystemCommentator to wake replaces it.
	/// </summary>
	public static SystemCommentator		Get			= null;

	private Queue<Comment>				m_queue		= new Queue<Comment>();

	//---------------------------------------------------------------
	void Awake()
	{
		Get = this;
	}

	//---------------------------------------------------------------
	public void		AddCommentToQueue(Comment.eCommentType type, Comment.eCommentTeamFocus focus)
	{
		m_queue.Enqueue(new Comment(type, focus));
	}

	//---------------------------------------------------------------
	void Update()
	{
		if (m_queue.Count > 0)
		{
			Comment comment = m_queue.Dequeue();
			Debug.Log("Commentator: " + comment.m_type + " (" + comment.m_focus + ")");
		}
	}
}
