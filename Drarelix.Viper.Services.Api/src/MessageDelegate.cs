/*
 * Callback for reporting a text message, flagged as an error or not.
 */
namespace  Drarelix.Viper.Services.Api;

public delegate void MessageDelegate( string message, bool isError );
