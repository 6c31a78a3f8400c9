using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using UnityEngine;

/// <summary>
/// A builder that generates all the expected results for a domain.
/// </summary>
public class DomainTemplateBuilder : MonoBehaviour {

    /// <summary>
    /// Generates a new domain type based on the specific requirements
    /// </summary>
    public DomainTemplate GenerateNewDomain(SQLiteConnection con, HashSet<int> packageIds )
    {
        // A fresh template is made on every call, so no earlier domain's values carry over.
        var domainTemplate = new DomainTemplate(); // build a completely new one.

        // Create the command and DataTable
        using(var cmd = con.CreateCommand())
        {
            var packageParamNames = new List<string>();
            foreach (var packageId in packageIds)
            {
                var paramName = "@package_id" + packageParamNames.Count;
                cmd.Parameters.AddWithValue(paramName, packageId);
                packageParamNames.Add(paramName);
            }
            cmd.CommandText = "Select * FROM vwTemplatePackageDomains WHERE domain_package_id IN (" + string.Join(", ", packageParamNames.ToArray()) + ")";

            using(var dataTable = new DataTable())
            {
                // fill dataTable
                using(var da = new SQLiteDataAdapter(cmd))
                {
                    // Every matching domain row is loaded first, and one is then chosen at random
                    // with equal chance, not by weight.
                    da.Fill(dataTable);

                    // Load new values based on the domain
                    var randomDataTableRow = dataTable.GetRandomRow();
                    // The id column goes through Convert.ToInt32 because SQLite may return
                    // integers as Int64; the text columns are cast directly.
                    domainTemplate.id = Convert.ToInt32(randomDataTableRow["domain_id"]);
                    domainTemplate.name = (string)randomDataTableRow["domain_name"];
                    domainTemplate.desc = (string)randomDataTableRow["domain_description"];
                }
            }
        }

        return domainTemplate;
    }
}
