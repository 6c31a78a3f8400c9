/*
 * Builds a sector template by querying a SQLite view for sectors in one domain whose package is
 * among the given ids. It then takes one row chosen by its weight column and copies that row's
 * sector id, name and description into the template.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SQLite;
using UnityEngine;

public class SectorTemplateBuilder : MonoBehaviour
{

    public SectorTemplate GenerateNewSector(SQLiteConnection con, HashSet<int> packageIds, int domainId)
    {
        SectorTemplate template = new SectorTemplate();
        using (var cmd = con.CreateCommand())
        {
            List<string> packageParams = new List<string>();
            int packageIndex = 0;
            foreach (int packageId in packageIds ?? new HashSet<int>())
            {
                // Each package id gets its own numbered parameter, so two ids give @package_id0
                // and @package_id1. The IN list is then built from these parameter names rather
                // than from the raw values.
                string paramName = "@package_id" + packageIndex++;
                packageParams.Add(paramName);
                cmd.Parameters.AddWithValue(paramName, packageId);
            }
            cmd.CommandText = "select * from vwTemplateDomainsSectors WHERE domain_id = @domain_id AND (sector_package_id IN (" + string.Join(", ", packageParams.ToArray()) + "))";
            cmd.Parameters.AddWithValue("domain_id", domainId);

            using (DataTable dt = new DataTable())
            {
                using (var da = new SQLiteDataAdapter(cmd))
                {
                    da.Fill(dt);
                    {
                        // Only the sector columns of the chosen row are read.
                        DataRow row = dt.GetRandomWeightedRow("weight");

                        template.id = Convert.ToInt32(row["sector_id"]);
                        template.name = (string)row["sector_name"];
                        template.desc = (string)row["sector_desc"];
                    }
                }
            }
        }
        return template;
    }
}
