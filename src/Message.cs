/*
 * Builds one inbox message from a server record whose keys are Id, MessageType, Subject, Subtitle
 * and the amount fields.
 */
using SimpleJSON;

//A message of the player's inbox. messageType: coins 0/2/5/7, spins 6, tickets 11/12, prize 1/4/8/9/10/13/14, letter 3.
public class Message
{
	public int ID;
	public int messageType;
	public string MessageSubject;
	public string MessageSubtitle;
	public int CoinAmount;
	public int SpinAmount;
	public int TicketAmount;

	public Message(JSONNode data)
	{
		// MessagesPage.AddItems uses ID to skip messages it has already listed.
		ID = UtilityFunctions.GetDataInt(data, "Id");
		messageType = UtilityFunctions.GetDataInt(data, "MessageType");
		MessageSubject = UtilityFunctions.GetDataString(data, "Subject", false, string.Empty);
		MessageSubtitle = UtilityFunctions.GetDataString(data, "Subtitle", false, string.Empty);
		CoinAmount = UtilityFunctions.GetDataInt(data, "CoinAmount");
		SpinAmount = UtilityFunctions.GetDataInt(data, "SpinAmount");
		TicketAmount = UtilityFunctions.GetDataInt(data, "TicketAmount");
	}
}
