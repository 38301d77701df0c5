using UnityEngine;

public class RPC : MonoBehaviour
{
    public string ID;
    // Start is called before the first frame update
    void Start()
    {
        // Subscribes to a static event, so the matching unsubscribe in OnDestroy is needed to keep
        // destroyed objects from being called.
        RPCControl.ChangeOutlineState += ChangeOutlineState;
    }

    private void OnDestroy()
    {
        RPCControl.ChangeOutlineState -= ChangeOutlineState;
    }

    void ChangeOutlineState(bool state)
    {
        // Needs an Outline somewhere under this object; RPCGrid.ChangeRPC adds one as a child.
        GetComponentInChildren<Outline>().enabled = state;
    }






    // Update is called once per frame
    void Update()
    {

    }




}
