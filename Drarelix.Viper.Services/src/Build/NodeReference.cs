/*
 * Pairs a node with the linked unit it was resolved in.
 */
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.Deprecated;

namespace Drarelix.Viper.Services.Build;

public sealed record NodeReference(LinkedUnit Context, Node Node);
