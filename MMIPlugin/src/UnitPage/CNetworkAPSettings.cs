/*
 * Holds three flags about a network's AP state, all starting false. Setting APStarted to true also
 * sets IsLogExist; setting it to false leaves IsLogExist unchanged.
 */
namespace UnitPage
{
  public class CNetworkAPSettings
  {

    public CNetworkAPSettings()
    {
      APStarted = false;
      RestartedNetwork = false;
      IsLogExist = false;
    }

    private bool m_APStarted;

    public bool APStarted
    {
      get
      {
        return m_APStarted;
      }

      set
      {
        m_APStarted = value;
        if (m_APStarted)
        {
          this.IsLogExist = true;
        }
      }
    }

    public bool RestartedNetwork
    {
      get;
      set;
    }

    public bool IsLogExist
    {
      get;
      set;
    }
  }
}
