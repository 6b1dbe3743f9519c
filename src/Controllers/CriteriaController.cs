/*
 * CRUD endpoints for evaluation criteria, built the same way as the charge endpoints. Each action
 * validates the bearer token and answers 401 when Fn.ValidateToken returns null. It then works
 * through a repository scoped to the request and returns a ResponseOperation inside 200 OK. On
 * create, names must be unique regardless of case. Updates and deletes require the id to exist
 * first. Listings come back sorted by Order. Unlike deleting a charge, deleting a criterion
 * touches no other records.
 */
using CloudJourneyApi.Code;
using CloudJourneyApi.Data;
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;

namespace CloudJourneyApi.Controllers
{
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class CriteriaController : ApiController
    {
        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Post([FromBody] CloudJourney_Criteria entity)
        {
            // Null means the token failed validation; nothing is read or written before this
            // check.
            string email = Fn.ValidateToken(this.ControllerContext);
            if (email == null)
            {
                return Unauthorized();
            }

            // Replaced on every path below, including the catch, so this default instance is never
            // what the client receives.
            ResponseOperation response = new ResponseOperation();
            try
            {
                using (Repository<CloudJourney_Criteria> repo = new Repository<CloudJourney_Criteria>())
                {

                    // Upper-casing both names makes the duplicate check case-insensitive, e.g.
                    // "Cost" blocks a later "COST".
                    var find = repo.Find(x => x.Name.ToUpper() == entity.Name.ToUpper());
                    if (find == null)
                    {
                        // Only an empty Guid is replaced with a new one; an id supplied by the
                        // client is kept.
                        if (entity.Id == Guid.Empty)
                            entity.Id = Guid.NewGuid();

                        // Insert returns the stored entity, which is echoed to the client; null is
                        // treated as failure.
                        var add = repo.Insert(entity);
                        if (add != null)
                        {
                            response = ResponseOperation.GetExitoResponse("Criterio registrado correctamente", add);
                        }
                        else
                        {
                            response = ResponseOperation.GetErrorResponse("No fue posible registrar el criterio, inténtelo nuevamente.");
                        }
                    }
                    else
                    {
                        response = ResponseOperation.GetErrorResponse("El criterio ya se encuentra registrado, por favor verifiqué.");
                    }
                }
            }
            catch (Exception ex)
            {
                // The whole exception is placed in Error and serialized with the response, still
                // under 200 OK.
                response = ResponseOperation.GetErrorResponse(ex.Message, ex);
            }

            return Ok(response);
        }

        [HttpPut]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Put([FromBody] CloudJourney_Criteria entity)
        {
            string email = Fn.ValidateToken(this.ControllerContext);
            if (email == null)
            {
                return Unauthorized();
            }

            ResponseOperation response = new ResponseOperation();
            try
            {
                using (Repository<CloudJourney_Criteria> repo = new Repository<CloudJourney_Criteria>())
                {

                    // The entity must already exist by Id; an unknown Id yields an error response
                    // rather than an insert.
                    var find = repo.Find(x => x.Id == entity.Id);
                    if (find != null)
                    {
                        var update = repo.Update(entity);
                        if (update)
                        {
                            // Returns the request entity as sent, not a reread of the stored row.
                            response = ResponseOperation.GetExitoResponse("Criterio actualizado correctamente", entity);
                        }
                        else
                        {
                            response = ResponseOperation.GetErrorResponse("No fue posible actualizar la información del criterio, inténtelo nuevamente.");
                        }
                    }
                    else
                    {
                        response = ResponseOperation.GetErrorResponse("No se encontró el registro que desea actualizar, por favor verifiqué.");
                    }
                }
            }
            catch (Exception ex)
            {
                response = ResponseOperation.GetErrorResponse(ex.Message, ex);
            }

            return Ok(response);
        }

        [HttpDelete]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Delete([FromUri] Guid id)
        {
            string email = Fn.ValidateToken(this.ControllerContext);
            if (email == null)
            {
                return Unauthorized();
            }

            ResponseOperation response = new ResponseOperation();
            try
            {
                using (Repository<CloudJourney_Criteria> repo = new Repository<CloudJourney_Criteria>())
                {

                    var find = repo.Find(x => x.Id == id);
                    if (find != null)
                    {
                        // Deleting by predicate removes every row with this Id; the boolean result
                        // is echoed as the payload.
                        var delete = repo.Delete(x => x.Id == id);
                        if (delete)
                        {
                            response = ResponseOperation.GetExitoResponse("Criterio eliminado correctamente", delete);
                        }
                        else
                        {
                            response = ResponseOperation.GetErrorResponse("No fue posible eliminado el criterio, inténtelo nuevamente.");
                        }
                    }
                    else
                    {
                        response = ResponseOperation.GetErrorResponse("No se encontró el registro que desea eliminar, por favor verifiqué.");
                    }
                }
            }
            catch (Exception ex)
            {
                response = ResponseOperation.GetErrorResponse(ex.Message, ex);
            }

            return Ok(response);
        }

        [HttpGet]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Get()
        {
            string email = Fn.ValidateToken(this.ControllerContext);
            if (email == null)
            {
                return Unauthorized();
            }

            ResponseOperation response = new ResponseOperation();
            try
            {
                using (Repository<CloudJourney_Criteria> repo = new Repository<CloudJourney_Criteria>())
                {

                    // Ordered ascending by Order; when nothing is stored, the client gets an error
                    // response rather than an empty list.
                    var find = repo.Where().OrderBy(x => x.Order);
                    if (find != null && find.Any())
                    {
                        response = ResponseOperation.GetExitoResponse("Consulta ejecutada correctamente", find);
                    }
                    else
                    {
                        response = ResponseOperation.GetErrorResponse("No se encontró datos registrados.");
                    }
                }
            }
            catch (Exception ex)
            {
                response = ResponseOperation.GetErrorResponse(ex.Message, ex);
            }

            return Ok(response);
        }
    }
}
