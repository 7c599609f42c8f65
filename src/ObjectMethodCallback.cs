//Type of FacebookManager.waitingObjectCallback, which nothing sets.
public class ObjectMethodCallback
{
}
