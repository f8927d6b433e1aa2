namespace Drarelix.Viper.Model;

/// <summary>
/// Configurations from Ethos U4 system
/// https://developer.arm.com/-/media/Arm%20Developer%20Community/PDF/Configuration%20Reference%20Guide-Ethos-U.pdf?revision=98203b27-7402-4c38-ac11-088940359c72&hash=4C407B278B1A155A32914572851696CA
/// </summary>
public enum EthosUSystemConfig
{
    /// <summary>
    /// The only member, so it is also the default value.
    /// </summary>
    Pse84M55U55400MHz
}
