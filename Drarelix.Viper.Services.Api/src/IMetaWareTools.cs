/*
 * Declares tools that check for a MetaWare installation and produce code files from an h5 model
 * file, either from a cached model or by converting it with event handlers.
 */
using System.Collections.Immutable;
using Drarelix.Viper.Model;

namespace  Drarelix.Viper.Services.Api;

public interface IMetaWareTools
{
    bool CheckMetaWareInstallation();
    IImmutableList<CodeFile> MetaWareGetCachedModel( string h5File, MetaWareOptions options );
    IImmutableList<CodeFile> MetaWareConvertModel( string h5File, MetaWareOptions options, MetaWareProcessEventHandlers handlers );
    IImmutableList<CodeFile> GetMetaWareWrapperCodeFiles();
}
