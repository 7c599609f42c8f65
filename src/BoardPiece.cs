/*
 * Holds a tile's goal and current grid position and forwards pointer presses to its
 * SlideGameManager. SetStartItems must run first: it sets the board, makes goal equal current, and
 * applies Hidden. Presses reach TryToSwitch only while IsRunning is true.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BoardPiece : MonoBehaviour, IPointerDownHandler {
	
	public int GoalX;
	public int GoalY;
	public int CurrentX;
	public int CurrentY;
	public int Place;

	public Image Image;
	
	public Image ShadowEffect;
	
	private bool _hidden;
	
	public RectTransform Rect;
	
	public bool Hidden
	{
		get
		{
			return _hidden;
		}
		set{
			_hidden = value;
			
			// Hiding clears the alpha and destroys the shadow object, so un-hiding later restores
			// a white image but no shadow.
			if(value)
			{
				Image.color = new Color(1,1,1,0);
				if(ShadowEffect != null) 
				{
					Destroy(ShadowEffect.gameObject);
				}
				ShadowEffect = null;
			}
			else
			{
				Image.color = Color.white;
			}
			
		}
	}
	
	public Button PieceSwitch;
	SlideGameManager Board;
	public Text NumberText;

	public bool IsRunning;

	public void SetStartItems(int x, int y, SlideGameManager board, bool hidden, int count )
	{
		CurrentX = x;
		CurrentY = y;
		GoalX = x;
		GoalY = y;
		Board = board;
		Hidden = hidden;
		Place = count;
	}

	public bool InPlace()
	{
		return CurrentX == GoalX && CurrentY == GoalY;
	}
	
	public void SetBoard(SlideGameManager cBoard)
	{
		Board = cBoard;
	}
	
	public void SetCurretPos(int x, int y)
	{	
		CurrentX = x;
		CurrentY = y;
	}
	
	public void SwitchPiece()
	{
		if(IsRunning)
			Board.TryToSwitch(CurrentX, CurrentY);
	}
	
	public void ShowNumber()
	{
		if(!Hidden)
		{
			// Hidden pieces keep their old text; Place 5 shows "5".
			NumberText.text = string.Empty + Place;
		}
	}
	
	public void SetShadow(Color myColor)
	{
		if(ShadowEffect != null)
		{
			ShadowEffect.color = myColor;
		}
	}
	
	public void OnPointerDown(PointerEventData data)
	{
		SwitchPiece();
	}
}
