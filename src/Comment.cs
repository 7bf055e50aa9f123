/// <summary>
/// One remark for the commentator to make.
/// </summary>
public class Comment
{
	public enum eCommentType
	{
		CTShooting,
	}

	public enum eCommentTeamFocus
	{
		CTFBoth,
	}

	public eCommentType			m_type;
	public eCommentTeamFocus	m_focus;

	//---------------------------------------------------------------
	public Comment(eCommentType type, eCommentTeamFocus focus)
	{
		m_type	= type;
		m_focus	= focus;
	}
}
